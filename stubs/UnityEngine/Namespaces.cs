namespace UnityEngine {} namespace UnityEngine.UI {} namespace TMPro {} namespace Cinemachine {}
namespace UnityEngine.ResourceManagement.AsyncOperations {} namespace UnityEngine.AddressableAssets {}
namespace UnityEngine.SceneManagement {} namespace UnityEngine.ResourceManagement.ResourceLocations {}
namespace UnityEngine.Serialization {} namespace UnityEngine.VFX {} namespace UnityEngine.InputSystem {}
namespace UnityEngine.Rendering {} namespace UnityEngine.Networking {} namespace UnityEngine.Events {} namespace UnityEngine.EventSystems {}
namespace SF {}
