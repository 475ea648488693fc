/*
 * Quest availability states, and a quest giver contract that receives the current state through
 * SetQuestState.
 */
namespace Game.Characters.Lilith
{
    public enum QuestGiverQuestsState
    {
        /// <summary>
        /// First member, so None is the default value 0.
        /// </summary>
        None,
        NotAvailable,
        Available,
        Active,
        Completed
    }

    public interface IQuestGiver
    {
        void SetQuestState(QuestGiverQuestsState state);
    }
}
