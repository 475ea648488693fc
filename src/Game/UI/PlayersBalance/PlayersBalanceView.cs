/*
 * A MonoBehaviour that loads the balance UXML into its UIDocument in Awake. In Start, it hands the
 * tree's balance container and the injected player's Uid to PlayersBalanceController.InitializeUI.
 * Zenject supplies the controller, signal bus and player through Construct.
 */
using Game.Characters.Interfaces;
using Game.Core.Uids;
using Game.Wallets;
using Game.Wallets.Impls;
using UnityEngine;
using UnityEngine.UIElements;
using Zenject;

namespace Game.UI.PlayersBalance
{
	[RequireComponent(typeof(UIDocument))]
	public class PlayersBalanceView : MonoBehaviour
	{
		private UIDocument _uiDocument;
		
		private PlayersBalanceController _controller;
		private SignalBus _signalBus;
		private IPlayer _player;
		
		[Inject]
		public void Construct(
			PlayersBalanceController controller,
			SignalBus signalBus,
			IPlayer player)
		{
			_controller = controller;
			_signalBus = signalBus;
			_player = player;
		}

		private void Awake()
		{
			_uiDocument = GetComponent<UIDocument>();
			if (_uiDocument == null)
			{
				Debug.LogError("[PlayersBalanceView] UIDocument component not found!");
				return;
			}

			// The path is relative to a Resources folder, and the loaded asset replaces whatever
			// tree the UIDocument held.
			var visualTreeAsset = Resources.Load<VisualTreeAsset>("Prefabs/Ui/PlayersBalance/PlayersBalance");
			if (visualTreeAsset == null)
			{
				Debug.LogError("[PlayersBalanceView] PlayersBalance.uxml not found in Resources!");
				return;
			}
			
			_uiDocument.visualTreeAsset = visualTreeAsset;
		}

		private void Start()
		{
			if (_uiDocument == null || _controller == null)
			{
				Debug.LogError("[PlayersBalanceView] Missing required components!");
				return;
			}

			// If Awake failed to load the asset, this query can find no container, which is then
			// logged below.
			var container = _uiDocument.rootVisualElement.Q<VisualElement>("balance-container");
			if (container != null)
			{
				// The player's Uid becomes the wallet id the controller filters wallet signals by.
				_controller.InitializeUI(container, _player.Uid);
			}
			else
			{
				Debug.LogError("[PlayersBalanceView] balance-container not found in UXML!");
			}
		}
	}
}
