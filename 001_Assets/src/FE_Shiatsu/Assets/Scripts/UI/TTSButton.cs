/*
 * Button subclass that holds the text to speak and shows or hides a separate stop button. When the
 * stop button is shown while this button is active, it fades to alphaDest over half a second.
 */
using UnityEngine;
using UnityEngine.UI;
using HAExtensionMethods;

public class TTSButton : Button
{
  public string textToSpeak;
  public string scenenameComponentname;
  public Button stopSpeechButton;

  public float alphaDest = 0.2f;

  public void EnableStopSpeechButton()
  {
    if (stopSpeechButton != null)
    {
      stopSpeechButton.gameObject.SetActive(true);
      if (IsActive())
        stopSpeechButton.CrossFadeAlpha(alphaDest, 0.5f, true, this);
    }
  }

  public void DisableStopSpeechButton()
  {
    if (stopSpeechButton != null)
      stopSpeechButton.gameObject.SetActive(false);
  }

}
