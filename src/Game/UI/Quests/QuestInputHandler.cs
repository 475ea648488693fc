/*
 * Polls the keyboard every frame. J toggles the quest journal, and Escape closes the journal only
 * when it is already open.
 */
using Game.UI.Quests;
using UnityEngine;
using Zenject;

namespace Game.UI.Quests
{
    public class QuestInputHandler : ITickable
    {
        private readonly QuestJournalController _journalController;

        public QuestInputHandler(QuestJournalController journalController)
        {
            _journalController = journalController;
        }

        public void Tick()
        {
            if (Input.GetKeyDown(KeyCode.J))
            {
                ToggleJournal();
            }

            // Escape is checked after J in the same tick, so pressing both in one frame that opens
            // the journal closes it again right away.
            if (Input.GetKeyDown(KeyCode.Escape))
            {
                if (_journalController.IsOpen())
                {
                    _journalController.Hide();
                }
            }
        }

        private void ToggleJournal()
        {
            _journalController.Toggle();
        }
    }
}
