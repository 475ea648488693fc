using Game.Core.Uids;

namespace Game.Interactables.Signals
{
	/// <summary>
	/// Запускается после успешного выполнения взаимодействия,
	/// чтобы обработать эффекты этого взаимодействия, например валюту за использование лифта.
	/// </summary>
	public readonly struct InteractCompletedSignal
	{
		/// <summary>
		/// Уникальный идентификатор (Uid) объекта, с которым пользователь взаимодействовал
		/// </summary>
		public Uid TargetUid { get; }

		/// <summary>
		/// Тип EInteractableType объекта, с которым пользователь взаимодействовал
		/// </summary>
		public EInteractableType TargetType { get; }

		/// <summary>
		/// TargetUid may be Uid.Empty when the interacted object had no usable id.
		/// </summary>
		public InteractCompletedSignal(Uid targetUid, EInteractableType targetType)
		{
			TargetUid = targetUid;
			TargetType = targetType;
		}
	}
}
