/*
 * Keeps SmartDBG log redirection active only while this component is enabled.
 */
using UnityEngine;

public class DebugRedirector : MonoBehaviour
{
  void OnEnable ()
  {
    SmartDBG.EnableLogRedirect();
  }
  void OnDisable () 
  {
    SmartDBG.DisableLogRedirect();
  }
}
