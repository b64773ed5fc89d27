/*
 * Static holders for the slices of the lobby's library response. LobbyServer.HandleLibraryResponse
 * fills them, and other code reads them, for example the locale strings used by the servers'
 * Connect methods.
 */
using Game.Network.SerializableData;

namespace Game.Network.RuntimeData
{
	public class RemoteMutableData
	{
		public static MasterResponseData<ControlResponse> controlData;

		public static MasterResponseData<SceneResponse> sceneData;

		public static MasterResponseData<SkinResponse> skinData;

		public static MasterResponseData<CurrencyResponse> currencyData;

		public static MasterResponseData<BankResponse> bankData;

		public static MasterResponseData<MarketResponse> marketData;

		public static MasterResponseData<LocaleResponse> localeData;

		public static MasterResponseData<AdResponse> adData;
	}
}
