/*
 * Shows a dismissable warning window with a row of language flag buttons. DisplayInternetWarning
 * resets the open timer and shows the window. For the first second after that, LateUpdate ignores
 * input. After that second, a press-and-release shorter than 0.2 seconds hides the window.
 * Pressing a flag sets the language, cancels any tap in progress and highlights only that flag.
 */
using System;

using UnityEngine;

public class InternetWarningWindow : GUIWindow
{
  private bool promptActive = false;

  private float openTime = 0f;

  private float tapTime = 0f;
  private bool tapActive = false;

  private Button[] flagButtons;

  protected void Awake()
  {
    base.Awake();

    promptActive = isShown;

    flagButtons = gameObject.GetComponentsInChildren<Button>();
  }

  private void UpdateFlagState()
  {
    string locale = LocalizationHelper.CurrentLanguage;

    for (int i = 0; i < flagButtons.Length; i++)
    {
      // The match ignores case. Every child of the matching button is switched on, and the
      // children of all other buttons are switched off.
      if (flagButtons[i].buttonData.ToLower() == locale.ToLower())
      {
        for (int j = 0; j < flagButtons[i].transform.childCount; j++)
        {
          Transform child = flagButtons[i].transform.GetChild(j);
          child.gameObject.SetActive(true);
        }
      }
      else
      {
        for (int j = 0; j < flagButtons[i].transform.childCount; j++)
        {
          Transform child = flagButtons[i].transform.GetChild(j);
          child.gameObject.SetActive(false);
        }
      }
    }
  }

  public void DisplayInternetWarning()
  {
    openTime = 0;
    promptActive = true;

    Show(true, false);
  }

  void LateUpdate()
  {
    openTime += Time.deltaTime;

    if (promptActive && openTime > 1f)
    {
      if (Input.GetMouseButtonDown(0))
      {
        tapActive = true;
      }

      if (tapActive)
      {
        tapTime += Time.deltaTime;
      }

      // tapTime adds up frame time from press to release, so only a short tap closes the window. A
      // longer hold is discarded.
      if (Input.GetMouseButtonUp(0) && tapActive)
      {
        tapActive = false;

        if (tapTime < 0.2)
        {
          promptActive = false;

          Hide(true);
        }

        tapTime = 0;
      }
    }
  }

  void LanguageButtonPressed(Button.Event ev)
  {
    LocalizationHelper.SetLanguage(ev.data);

    // Clearing the tap here means the release after pressing a flag does not also close the
    // window.
    tapActive = false;
    tapTime = 0f;

    UpdateFlagState();
  }
}
