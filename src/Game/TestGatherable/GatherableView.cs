using Game.Characters.Interfaces;
using Game.Core.Interfaces;
using Game.Core.Uids;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;
using Zenject;
using TMPro;

namespace Game.TestGatherable
{
        /// <summary>
        /// A collectable that shows a world-space progress bar while being pulled in.
        /// </summary>
        [RequireComponent(typeof(Collider))]
        public class GatherableView : MonoBehaviour, IGatherable
        {
        /// <summary>
        /// Maps the string id to a Uid on every read through the shared mapping service.
        /// </summary>
        public Uid Uid { get => global::Core.IdMapping.UidMappingService.GetOrCreateUid(id); }

        // #note: Уникальный идентификатор объекта.
        [SerializeField] private string id;

        // #note: Костыль для отображения времени всасывания в отдельном WorldCanvas
        [SerializeField] private Canvas suckTimeCanvas;

        // #note: Полоска времени повлечения
        [SerializeField] private Image suckBar;
        // #note: Текст времени повлечения
        [SerializeField] private TMP_Text suckText;

        [FormerlySerializedAs("questEvtId")][SerializeField] private EQuestEventIdType eQuestEvtId;
        public EQuestEventIdType qEvtId => eQuestEvtId;

        [Inject] private IPlayer _player;

        // #note: Vars --> Awake
        private void Awake()
        {
            // Сбросить полоску и таймер всасывания
            suckBar.fillAmount = 0f;
            suckText.text = "";

            // Без этих 2х строчек неправильно отображается выпадаемый элемент, не знаю почему.
            suckTimeCanvas.GetComponent<RectTransform>().rotation = Quaternion.identity;
            // Kept hidden until UpdateSuctionTime reports progress above zero.
            suckTimeCanvas.gameObject.SetActive(false);
        }

        private void LateUpdate()
        {
            // Billboard work is skipped while the progress canvas is hidden.
            if (!suckTimeCanvas.gameObject.activeSelf) return;

            // Вращает canvas таймера повлечения объекта перед камерой игрока.
            Vector3 pos = _player.Position;
            suckTimeCanvas.transform.LookAt(pos);
            // LookAt aims the canvas's forward axis at the player, which would show its back; the
            // 180° turn makes it face them.
            suckTimeCanvas.transform.Rotate(0, 180f, 0);
        }

        public void Gather(Transform viewMuzzleTransform)
        {
            // Collection only deactivates the object; the muzzle transform is not used.
            gameObject.SetActive(false);
        }

        public void ResetSuctionBar()
        {
            // Обнуление только необходимого: полоски прогресса и таймера
            suckBar.fillAmount = 0f;
            suckText.text = "";

            // Скрыть полоску прогресса и таймер
            suckTimeCanvas.gameObject.SetActive(false);
        }
        public Vector3 Position { get => transform.position; }

        public void UpdateSuctionTime(float current, float required)
        {
            // #note: Когда current = 0, полоска времени не рендерится, ТОЛЬКО когда объект выскакивает из объекта.
            // Вылазящие и вновь всаженные объекты будут при current > 0 отображать полоску времени перед взаимодействием.
            if (current <= 0 || required <= 0)
            {
                suckTimeCanvas.gameObject.SetActive(false);
            }
            else
            {
                suckTimeCanvas.gameObject.SetActive(true);
                // Example: current 1.5, required 3 gives a half-filled bar labelled "1.5"; the
                // value is not clamped above 1.
                suckBar.fillAmount = current / required;
                suckText.text = $"{current:F1}";
            }
        }

    }
}
