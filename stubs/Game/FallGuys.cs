// Stand-in for the game's own assemblies (FG.Common, FGClient, TMPro, Il2CppSystem), with only the members that the mod and the host stand-in use.
using System.Collections.Generic;
using UnityEngine;

namespace FG.Common
{
    public class SlideShowViewModel : MonoBehaviour
    {
        public int _activeSlideIndex;
    }

    public class FallguyCustomisationHandler : MonoBehaviour
    {
        public Color bodyColour, secondaryColour;
        public float bodyMetallic, secondaryMetallic;

        public void UpdateBodyColours(Color bodyColour, Color secondaryColour)
        {
            this.bodyColour = bodyColour;
            this.secondaryColour = secondaryColour;
        }

        public void UpdateMetallic(float bodyMetallic, float secondaryMetallic)
        {
            this.bodyMetallic = bodyMetallic;
            this.secondaryMetallic = secondaryMetallic;
        }
    }

    public class FallGuysCharacterController : MonoBehaviour
    {
        public bool IsControlledLocally;
        public bool IsLocalPlayer;
        public LODs.LodLevel Lod;
    }

    public class FallGuysCharacterControllerInput : MonoBehaviour
    {
        public bool AcceptInput;
        public int PlayerIndex = -1;

        public void SetPlayerIndex(int index)
        {
            PlayerIndex = index;
        }
    }

    public class CameraDirector : MonoBehaviour
    {
        public List<GameObject> closeTargets = new List<GameObject>();
        public GameObject desiredCloseTarget;
        public bool closeShot;

        public void AddCloseCameraTarget(GameObject target, string targetName, bool isLocalPlayer, bool snap)
        {
            closeTargets.Add(target);
        }

        public void SetDesiredCloseTarget(GameObject target)
        {
            if (closeTargets.Contains(target))
            {
                desiredCloseTarget = target;
            }
        }

        public void UseCloseShot()
        {
            closeShot = true;
        }

        public void HandlePlayerCameraControls()
        {
            if (closeShot && desiredCloseTarget != null)
            {
                transform.position = desiredCloseTarget.transform.position;
            }
        }
    }
}

namespace FG.Common.LODs
{
    public enum LodLevel
    {
        Lod0
    }
}

namespace FGClient
{
    public class GlobalGameStateClient : MonoBehaviour
    {
        public GameConfig CommonConfig = new GameConfig();
    }

    public class GameConfig
    {
        public Il2CppSystem.Collections.Generic.List<GameObject> networkedObjectPrefabs { get; set; } = new Il2CppSystem.Collections.Generic.List<GameObject>();
    }
}

namespace TMPro
{
    public class TextMeshProUGUI : MonoBehaviour
    {
        public string text = "";
    }
}

namespace Il2CppSystem.Collections.Generic
{
    public class List<T> : System.Collections.Generic.List<T>
    {
    }
}
