namespace Game.Dialogs.Domain
{
    /// <summary>
    /// Одна реплика диалога.
    /// Содержит только текст.
    /// </summary>
    public sealed class DialogLine
    {
        public string Text { get; }

        public DialogLine(string text)
        {
            // Null text is stored as empty, so consumers never see null.
            Text = text ?? string.Empty;
        }
    }
}
