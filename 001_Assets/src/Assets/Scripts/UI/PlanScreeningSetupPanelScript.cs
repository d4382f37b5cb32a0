/*
 * Lets the user choose which screenings to plan, with one toggle per screening index.
 * SetupPanelContent fills the labels, hides word finding for languages without a translation,
 * preselects from the given parameters and blocks screenings that ran too recently. A coroutine
 * then writes the chosen states into the toggles. User changes come back through
 * OnScreeningToggleChange, which links indices 0 and 6 and reports the whole selection array to
 * the callback.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System.Collections;
using System.Linq;
using TMPro;
using System;

public class PlanScreeningSetupPanelScript : MonoBehaviour {

    [SerializeField]
    Toggle[] screeningToggles=null;

    Action<bool[]> OnChangedCallback=null;
    /// <summary>
    /// Selection per screening index; the toggles mirror this array, and it is what the callback
    /// receives.
    /// </summary>
    bool[] useScreening=new bool[VISCConst.NUM_SCREENINGS];
    /// <summary>
    /// True while the coroutine sets the toggles itself, so the change events this causes are not
    /// treated as user input.
    /// </summary>
    bool insideSetScreeningToggles=false;

    public void SetupPanelContent(string[] labels,HA_VISC_Param VISCparam, string language, Action<bool[]> callback) {
        OnChangedCallback=callback;
        VISC_AllSessionsOverview overviews=UserDataSaver.instance.screeningResultsSummary;
        for (int i=0;i<VISCConst.NUM_SCREENINGS;i++) {
            if ((i==(int)VISCConst.VISCScreenings.WordFinding) && (GlobalConst.VISC_WORDFINDER_TRANSLATED.IndexOf(language)<0)) {
                screeningToggles[i].transform.parent.gameObject.SetActive(false);
                useScreening[i]=false;
            } else {
                TextMeshProUGUI mytext = screeningToggles[i].gameObject.GetComponentInChildren<TextMeshProUGUI>();
                if (mytext!=null) {
                    mytext.text=labels[i];
                }
                useScreening[i]=VISCparam.ScreeningsToUse.IndexOf(i.ToString())>=0;
                VISCConst.VISCScreenings myscreening=(VISCConst.VISCScreenings)i;
                bool repeatBlocked=false;
                double days=0.0;
                DateTime endDT=DateTime.MinValue;
                if (overviews!=null) {
                    if (overviews.ContainsKey(myscreening)) {
                        VISC_SessionOverview lastSess=overviews.Get(myscreening).Last();
                        VISC_SessionOverview s=lastSess;
                        endDT=s.EndDT;
                        days=(DateTime.Now-endDT).TotalDays;
                        // A screening whose last session ended fewer than SCREENING_REPEAT_DAYS
                        // ago is deselected and locked. With a limit of 7, a session that ended
                        // 3.5 days ago blocks it.
                        if (days<VISCConst.SCREENING_REPEAT_DAYS) {
                            repeatBlocked=true;
                        }
                    }
                }
                if (repeatBlocked) {
                    useScreening[i]=false;
                    screeningToggles[i].interactable=false;
                    Debug.Log(string.Format("Screening {0} is used {1} days ago, can't be choosen",myscreening.ToString(),(int)days));
                }
            }
        }
        StartCoroutine(SetScreeningToggles());
    }

    IEnumerator SetScreeningToggles() {
        insideSetScreeningToggles=true;
        // Waits one frame before writing isOn and another before clearing the flag, so change
        // events raised in between are ignored.
        yield return null;
        for (int i=0;i<VISCConst.NUM_SCREENINGS;i++) {
            screeningToggles[i].isOn=useScreening[i];
        }
        yield return null;
        insideSetScreeningToggles=false;
    }

    public void OnScreeningToggleChange(bool isOn) {
        if (insideSetScreeningToggles) return;
        for (int i=0;i<screeningToggles.Length;i++) {
            // The change event carries only the new value, so the changed toggle is found as the
            // one currently selected in the EventSystem.
            if (EventSystem.current.currentSelectedGameObject==screeningToggles[i].gameObject) {
                useScreening[i]=isOn;
                Debug.Log("Screening Toggle changed: "+screeningToggles[i].name);
                if (i==0) {
                    useScreening[6]=useScreening[i];
                } else
                if (i==6) {
                    useScreening[0]=useScreening[i];
                }
                // Indices 0 and 6 mirror each other and stay allowed only while at least two of
                // indices 1 to 5 are chosen. With only 2 and 4 chosen, both may be on; unchecking
                // 4 leaves a count of 1 and clears 0 and 6.
                int count=0;
                for (int j=1;j<6;j++) {
                    if (useScreening[j]) {
                        count++;
                    }
                }
                if (count<2) {
                    useScreening[0]=false;
                    useScreening[6]=false;
                }
                StartCoroutine(SetScreeningToggles());
                break;
            }
        }
        if (OnChangedCallback!=null) {
            // Passes the panel's own array rather than a copy, and is called even when no toggle
            // matched the selected object.
            OnChangedCallback(useScreening);
        }
    }
}
