// Stand-in for the game's own classes, not the game: only what the plugin reads and the example's
// host part sets, each patched class with the Start that the plugin's patch names.
using TMPro;
using UnityEngine;

namespace Photon.Pun
{
    // Single player unless the host says this machine joined a room as a client.
    public static class PhotonNetwork
    {
        public static bool InRoom;
        public static bool IsMasterClient;
    }
}

public static class SemiFunc
{
    public static bool IsMasterClientOrSingleplayer() => !Photon.Pun.PhotonNetwork.InRoom || Photon.Pun.PhotonNetwork.IsMasterClient;
}

public class LocalizedAsset : Object
{
    public string text;
}

public class ExtractionPoint : MonoBehaviour
{
    public LocalizedAsset localizedExtractionCompleted;
    public LocalizedAsset localizedExtractionExtracting;
    public LocalizedAsset localizedExtractionLocked;
    public LocalizedAsset localizedExtractionReady;
    public LocalizedAsset localizedExtractionActive;
    public LocalizedAsset localizedExtractionTaxReturn;
    public LocalizedAsset localizedBigMessageExtractionActivated;
    public LocalizedAsset localizedBigMessageExtractionCompleted;
    public LocalizedAsset localizedFocusFillValuables;
    public LocalizedAsset localizedFocusAvoidGrenades;
    public LocalizedAsset localizedFocusFindNext;
    public LocalizedAsset localizedFocusBackToTruck;
    public TMP_Text haulGoalScreen;
    public TMP_Text tubeScreenText;
    public TMP_Text emojiScreen;

    private void Start() => RefreshLocalizations();

    // The screens take their texts anew; a point starts locked.
    public void RefreshLocalizations()
    {
        if (tubeScreenText != null)
            tubeScreenText.text = localizedExtractionLocked?.text;
    }
}

public class StartRoom : MonoBehaviour
{
    private void Start() { }
}

public class ChargingStation : MonoBehaviour { }

public class ValuableObject : MonoBehaviour
{
    private void Start() { }
}

public class PhysGrabObject : MonoBehaviour
{
    public void Teleport(Vector3 position, Quaternion rotation) => transform.SetPositionAndRotation(position, rotation);
}

public class LevelGenerator : MonoBehaviour
{
    public static LevelGenerator Instance;
    public bool Generated;
    // The level being played, by name.
    public string levelName;

    private void Awake() => Instance = this;
}
