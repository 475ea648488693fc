/*
 * Turns dialog signals from the SignalBus into four reactive properties that DialogController
 * binds to. A start signal opens the dialog and sets the speaker and the advance flag. A line
 * signal sets the text and re-reads the advance flag from the service. An end signal resets every
 * property to the closed state.
 */
using Game.Dialogs.Application;
using Game.Dialogs.Signals;
using UniRx;
using Zenject;

namespace Game.UI.Dialogs
{
    public sealed class DialogViewModel : IInitializable, System.IDisposable
    {
        private readonly IDialogService _dialogService;
        private readonly SignalBus _signalBus;

        public ReactiveProperty<bool> IsOpen { get; } = new ReactiveProperty<bool>(false);
        public ReactiveProperty<string> SpeakerText { get; } = new ReactiveProperty<string>(string.Empty);
        public ReactiveProperty<string> LineText { get; } = new ReactiveProperty<string>(string.Empty);
        public ReactiveProperty<bool> CanAdvance { get; } = new ReactiveProperty<bool>(false);

        public DialogViewModel(IDialogService dialogService, SignalBus signalBus)
        {
            _dialogService = dialogService;
            _signalBus = signalBus;
        }

        public void Initialize()
        {
            _signalBus.Subscribe<DialogStartedSignal>(OnDialogStarted);
            _signalBus.Subscribe<DialogLineChangedSignal>(OnDialogLineChanged);
            _signalBus.Subscribe<DialogEndedSignal>(OnDialogEnded);
        }

        public void Dispose()
        {
            // TryUnsubscribe does not throw for a handler that was never subscribed, so Dispose
            // works even if Initialize did not run.
            _signalBus.TryUnsubscribe<DialogStartedSignal>(OnDialogStarted);
            _signalBus.TryUnsubscribe<DialogLineChangedSignal>(OnDialogLineChanged);
            _signalBus.TryUnsubscribe<DialogEndedSignal>(OnDialogEnded);
        }

        private void OnDialogStarted(DialogStartedSignal signal)
        {
            IsOpen.Value = true;
            // Falls back to the string form of the speaker character id when the NPC name is empty
            // or whitespace. The line text is not set here; it arrives only with a line-changed
            // signal.
            SpeakerText.Value = !string.IsNullOrWhiteSpace(signal.Dialog.NpcName)
                ? signal.Dialog.NpcName
                : signal.Dialog.SpeakerCharacterId.ToString();
            CanAdvance.Value = signal.Dialog.CanAdvance();
        }

        private void OnDialogLineChanged(DialogLineChangedSignal signal)
        {
            // A null line becomes an empty string, so the bound label never receives null.
            LineText.Value = signal.LineText ?? string.Empty;
            // Reads the flag from the service rather than the signal, and it is false when no
            // dialog is active.
            CanAdvance.Value = _dialogService.ActiveDialog != null && _dialogService.ActiveDialog.CanAdvance();
        }

        private void OnDialogEnded(DialogEndedSignal signal)
        {
            IsOpen.Value = false;
            SpeakerText.Value = string.Empty;
            LineText.Value = string.Empty;
            CanAdvance.Value = false;
        }
    }
}
