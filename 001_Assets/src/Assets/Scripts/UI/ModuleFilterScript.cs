/*
 * Drives a dropdown filter panel for training modules: it shows or hides itself from a button,
 * copies a saved filter into its toggles, and reports the checked toggles to a caller as a list of
 * module filters. SetupFilter has to run first, because it loads the logged-in user's filter and
 * stores the callback; until then the toggle handlers report nothing. Each toggle handler applies
 * its group rule and then rebuilds the whole list. While the panel is visible, Update keeps it as
 * wide as a reference frame and places it just below that frame.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System.Collections.Generic;
using System;

public class ModuleFilterScript : MonoBehaviour {

    /// <summary>
    /// Reference frame whose width this panel copies and below whose position Update places it.
    /// </summary>
    [SerializeField]
    RectTransform alignFilterFramePanel = null;
    [SerializeField]
    TextMeshProUGUI showFilterButtonIconText = null;
    [SerializeField]
    Toggle screenningToggle = null;
    [SerializeField]
    Toggle attentionToggle = null;
    [SerializeField]
    Toggle memoryToggle = null;
    [SerializeField]
    Toggle workingMemoryToggle = null;
    [SerializeField]
    Toggle languageToggle = null;
    [SerializeField]
    Toggle adlToggle = null;
    [SerializeField]
    Toggle evnoRioToggle = null;
    [SerializeField]
    Toggle neurovitalisToggle = null;
    [SerializeField]
    Slider columnSlider = null;
    
	RectTransform myRT;
    /// <summary>
    /// Receives the rebuilt filter list. It stays null until SetupFilter runs, and
    /// ApplyNewFilterSetup does nothing while it is null.
    /// </summary>
    System.Action<List<GlobalConst.ModuleFilter> > onChangeCallback = null;

	void Awake() {
		myRT=GetComponent<RectTransform>();
	}
    //---------------------------------------------------------------------------------------------------
    public void OnOpenFilterButtonClicked() {
        // Reads the state before flipping it, so the same method opens a closed panel and closes
        // an open one.
        bool wasActive=gameObject.activeInHierarchy;
        Debug.Log("OnOpenFilterButtonClicked, wasActive was "+wasActive.ToString());
        gameObject.SetActive(!wasActive);
        if (wasActive) {
            showFilterButtonIconText.text="\uf107"; //down arrow
        }
        else {
            showFilterButtonIconText.text="\uf106"; //up arrow
            // Clearing the cached size makes the next Update see a change and realign the panel,
            // because Update does not run while the panel is inactive and the reference frame may
            // have changed in the meantime.
            parentSize=Vector2.zero;
        }
    }
    //---------------------------------------------------------------------------------------------------
    public void OnScreenningToggleClicked(bool isOn) {
        ApplyNewFilterSetup();
    }
    //---------------------------------------------------------------------------------------------------
    public void OnAttentionToggleClicked(bool isOn) {
        // Only an uncheck can leave all five topic toggles off, so the group rule is checked only
        // then.
        if (!isOn) {
            DontAllowAllUnchecked(attentionToggle);
        }
        ApplyNewFilterSetup();
    }
    //---------------------------------------------------------------------------------------------------
    public void OnMemoryToggleClicked(bool isOn) {
        if (!isOn) {
            DontAllowAllUnchecked(memoryToggle);
        }
        ApplyNewFilterSetup();
    }
    //---------------------------------------------------------------------------------------------------
    public void OnWorkingMemoryToggleClicked(bool isOn) {
        if (!isOn) {
            DontAllowAllUnchecked(workingMemoryToggle);
        }
        ApplyNewFilterSetup();
    }
    //---------------------------------------------------------------------------------------------------
    public void OnLanguageToggleClicked(bool isOn) {
        if (!isOn) {
            DontAllowAllUnchecked(languageToggle);
        }
        ApplyNewFilterSetup();
    }
    //---------------------------------------------------------------------------------------------------
    public void OnAdlToggleClicked(bool isOn) {
        if (!isOn) {
            DontAllowAllUnchecked(adlToggle);
        }
        ApplyNewFilterSetup();
    }
    //---------------------------------------------------------------------------------------------------
    public void OnEvnoRioToggleClicked(bool isOn) {
        if (!isOn) {
            // EvnoRio and NEUROvitalis form a pair in which at least one stays on: unchecking one
            // forces the other on.
            neurovitalisToggle.isOn=true;
        }
        ApplyNewFilterSetup();
    }
    //---------------------------------------------------------------------------------------------------
    public void OnNeurovitalisToggleClicked(bool isOn) {
        if (!isOn) {
            evnoRioToggle.isOn=true;
        }
        ApplyNewFilterSetup();
    }
    //---------------------------------------------------------------------------------------------------
    void DontAllowAllUnchecked(Toggle stayOff) {
        // Keeps at least one of the five topic toggles on. If the last checked one was just
        // unchecked, all the others are turned on and the one passed in stays off. For example,
        // unchecking Attention when it alone was on turns on Memory, WorkingMemory, Language and
        // ADL.
        Toggle[] myToggles=new Toggle[] { attentionToggle, memoryToggle, workingMemoryToggle, languageToggle, adlToggle };
        bool hasChecked=false;
        foreach (Toggle t in myToggles) {
            if (t.isOn) {
                hasChecked=true;
                break;
            }
        }
        if (!hasChecked) {
            foreach (Toggle t in myToggles) {
                if (t!=stayOff) {
                    t.isOn=true;
                }
            }
        }
    }
    //---------------------------------------------------------------------------------------------------
    public void SetupFilter(System.Action<List<GlobalConst.ModuleFilter> > aOnChangeCallback, int gridColumnCount) {
        // Loads the saved filter of the logged-in user; each toggle is on exactly when its enum
        // value is in that list.
        List<GlobalConst.ModuleFilter> filter = UserDataSaver.instance.loggedinUser.UserModuleFilter;
        screenningToggle.gameObject.SetActive(UserDataSaver.instance.trainRecommendations != null);
        // The screening toggle is shown only when train recommendations exist. activeInHierarchy
        // is also false while this panel or a parent is inactive, and in that case the screening
        // option is set off.
        if (screenningToggle.gameObject.activeInHierarchy) {
            screenningToggle.isOn = filter.Contains(GlobalConst.ModuleFilter.ScreeningRecomOnly);
        } else {
            screenningToggle.isOn = false;
        }
        attentionToggle.isOn = filter.Contains(GlobalConst.ModuleFilter.Attention);
        memoryToggle.isOn = filter.Contains(GlobalConst.ModuleFilter.Memory);
        workingMemoryToggle.isOn = filter.Contains(GlobalConst.ModuleFilter.WorkingMem);
        languageToggle.isOn = filter.Contains(GlobalConst.ModuleFilter.Language);
        adlToggle.isOn = filter.Contains(GlobalConst.ModuleFilter.ADL);
        evnoRioToggle.isOn = filter.Contains(GlobalConst.ModuleFilter.EvnoRio);
        neurovitalisToggle.isOn = filter.Contains(GlobalConst.ModuleFilter.NEUROvitalis);
        // The slider value is the column count minus 3, so 3 columns give 0 and 5 columns give 2.
        columnSlider.value = gridColumnCount-3;
        // The callback is stored only after the toggles are set, so on the first setup any
        // ApplyNewFilterSetup call before this point returns early. The call below then reports
        // the loaded state once.
        onChangeCallback=aOnChangeCallback;
        ApplyNewFilterSetup();
    }
    //---------------------------------------------------------------------------------------------------
    void ApplyNewFilterSetup() {
        if (onChangeCallback==null) return;
        // A fresh list is built on every call in a fixed order, screening first, so the caller
        // always gets the complete current selection rather than a change.
        List<GlobalConst.ModuleFilter> newfilter = new List<GlobalConst.ModuleFilter>();
        if (screenningToggle.isOn) {
            newfilter.Add(GlobalConst.ModuleFilter.ScreeningRecomOnly);
        }
        if (attentionToggle.isOn) {
            newfilter.Add(GlobalConst.ModuleFilter.Attention);
        }
        if (memoryToggle.isOn) {
            newfilter.Add(GlobalConst.ModuleFilter.Memory);
        }
        if (workingMemoryToggle.isOn) {
            newfilter.Add(GlobalConst.ModuleFilter.WorkingMem);
        }
        if (languageToggle.isOn) {
            newfilter.Add(GlobalConst.ModuleFilter.Language);
        }
        if (adlToggle.isOn) {
            newfilter.Add(GlobalConst.ModuleFilter.ADL);
        }
        if (evnoRioToggle.isOn) {
            newfilter.Add(GlobalConst.ModuleFilter.EvnoRio);
        }
        if (neurovitalisToggle.isOn) {
            newfilter.Add(GlobalConst.ModuleFilter.NEUROvitalis);
        }
        onChangeCallback(newfilter);
    }
    //---------------------------------------------------------------------------------------------------
    public void OnPointerExit(BaseEventData e) {
        Debug.Log("ModuleFilterScript.OnPointerExit()");
        // Reuses the open/close handler; with the panel visible, this closes it and restores the
        // down arrow.
        OnOpenFilterButtonClicked();
    }
    //---------------------------------------------------------------------------------------------------
    Vector2 parentSize=Vector2.zero;
    void Update() {
        Vector2 newParentSize=alignFilterFramePanel.GetSize(CoordinateSystem.IgnoreAnchorsAndPivot);
        // Realigns only when the reference frame's size changes, not on every frame.
        if (parentSize!=newParentSize) {
            parentSize=newParentSize;
            Vector2 myParentPos=alignFilterFramePanel.GetPosition(CoordinateSystem.AsChildOfCanvas);
            float height=myRT.GetSize(CoordinateSystem.IgnoreAnchorsAndPivot).y;
            myRT.SetSize(new Vector2(parentSize.x,height),CoordinateSystem.IgnoreAnchorsAndPivot);
            // Keeps this panel's own height and places it that height below the reference
            // position. With the frame at (100, 300), a frame width of 400 and a panel height of
            // 200, the panel becomes 400 by 200 at (100, 100).
            myRT.SetPosition(new Vector2(myParentPos.x,myParentPos.y-height),CoordinateSystem.AsChildOfCanvas);
        }
    }
}
