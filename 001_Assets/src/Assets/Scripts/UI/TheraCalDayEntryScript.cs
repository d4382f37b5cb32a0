/*
 * Draws one day of a therapy calendar: a label for the date or plan day, and a row of slots
 * showing module icons with activity and duration bars. InitializeModule binds a day entry, a
 * culture, a right click menu and per-module activity maxima, then calls DrawEntry, which also
 * decides whether the day may be edited. Dropping a dragged module adds an entry to the day and
 * redraws it, and a left click highlights a slot and positions the menu for it. Drag and scroll
 * events are passed on to the nearest ScrollRect above, so the calendar still scrolls when a
 * gesture starts on a day.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System;
using System.Globalization;
using Shapes2D;
using UnityEngine.EventSystems;
using System.Collections.Generic;

public class TheraCalDayEntryScript : MonoBehaviour {

    [SerializeField]
    TextMeshProUGUI dayLabel=null;
    [SerializeField]
    GameObject[] frames=null;

    ModuleChoiceRightclickMenuScript clickMenu;

    Shape[] frameShapes=null;
    Image[] moduleImages=null;
    RectTransform[] activityBar=null;
    RectTransform[] durationBar=null;
    /// <summary>
    /// False for the fixed plan days counted from fixPlanStartDate, which are labelled by day
    /// number and can always be changed.
    /// </summary>
    bool isDateEntry=true;
    ScrollRect parentScrollRect=null;
    TherapyPlanData.TherapyPlanDayEntry currentEntry;
    CultureInfo myCulture;
    /// <summary>
    /// Set by DrawEntry and checked by OnDrop.
    /// </summary>
    bool canChange;
    /// <summary>
    /// Highest activity per module, indexed by module enum value; used to scale the activity bars.
    /// </summary>
    float[] maxActivity;
    /// <summary>
    /// True between a forwarded begin drag and its end drag, so OnDrag forwards only drags whose
    /// start reached the ScrollRect.
    /// </summary>
    bool passingEvent;

    private void Awake() {
        // Finds the nearest ScrollRect among the ancestors. If none exists it stays null, and drag
        // and scroll events are then not forwarded.
        for (Transform parent = transform.parent; parent!=null; parent = parent.parent) {
            parentScrollRect=parent.GetComponent<ScrollRect>();
            if (parentScrollRect!=null) break;
        }
    }

    void Start() {
        InitializeImages();
    }

    private void InitializeImages() {
        // Runs only once: InitializeModule may be called before Start, so both paths call this and
        // the second one returns here.
        if (this.moduleImages!=null) return;
        moduleImages=new Image[frames.Length];
        frameShapes=new Shapes2D.Shape[frames.Length];
        activityBar= new RectTransform[frames.Length];
        durationBar=new RectTransform[frames.Length];
        for (int i=0;i<frames.Length;i++) {
            frames[i].name="EMPTY_SLOT";
            moduleImages[i]=null;
            if (frames[i]!=null) {
                frameShapes[i]=frames[i].GetComponent<Shape>();
                // Each frame is expected to hold a Module Image child, which in turn holds
                // Duration Bar and Activity Bar; a missing child leaves its array slot null.
                // Images start fully transparent and the bars start hidden.
                Transform tr=frames[i].transform.Find("Module Image");
                if (tr!=null) {
                    moduleImages[i]=tr.GetComponent<Image>();
                    if (moduleImages[i]!=null) {
                        moduleImages[i].sprite=null;
                        moduleImages[i].color=new Color(0f,0f,0f,0f);
                        Transform tr2=moduleImages[i].transform.Find("Duration Bar");
                        if (tr2!=null) {
                            durationBar[i]=tr2 as RectTransform;
                            durationBar[i].gameObject.SetActive(false);
                        }
                        tr2=moduleImages[i].transform.Find("Activity Bar");
                        if (tr2!=null) {
                            activityBar[i]=tr2 as RectTransform;
                            activityBar[i].gameObject.SetActive(false);
                        }
                    }
                }
            }
        }
    }

    //-----------------------------------------------------------------------------------------
    // Drag and Drop Handling
    //-----------------------------------------------------------------------------------------

    public void OnDrop(BaseEventData data) {
        Debug.Log("OnDrop");
        if (!canChange) {
            return;
        }
        // The dragged object's name encodes the module as an enum name and the variant as an
        // integer, separated by a semicolon; for example, VISC;2 gives module VISC and variant 2.
        // Names without exactly one semicolon are ignored.
        string[] splits=((PointerEventData)data).pointerDrag.name.Split(';');
        if (splits.Length!=2) return;
        GlobalConst.HA_TrainModule theModule=(GlobalConst.HA_TrainModule)System.Enum.Parse(typeof(GlobalConst.HA_TrainModule),splits[0]);
        int theVariant=System.Convert.ToInt32(splits[1]);

        HA_VISC_Param visc=null;
        // A screening may be dropped only when at least one screening is still pending for this
        // day and none is already planned on it.
        if (theModule==GlobalConst.HA_TrainModule.VISC) {
            visc=new HA_VISC_Param(UserDataSaver.instance.choosenUser.patient);
            if (!UserDataSaver.instance.screeningResultsSummary.AtLeastOneScreeningPending(currentEntry.TheDay)) {
                Debug.Log("AtLeastOneScreeningPending() is false, can't drop screening");
                return;
            }
            if (currentEntry.IsScreeningPlanned()) {
                Debug.Log("only one screening a day allowed, can't drop screening");
                return;
            }

        }
        currentEntry.AddTherapyPlanEntry(new TherapyPlanData.TherapyPlanEntry(theModule,theVariant,-2,0,visc));

        // Redraws with the values stored by the last InitializeModule, so the new entry shows up
        // at once.
        InitializeModule(currentEntry,myCulture, clickMenu.gameObject, maxActivity);

    }

    public void OnPointerClick(BaseEventData baseEventData) {
        PointerEventData pointData=(PointerEventData)baseEventData;
        Debug.Log(pointData.pointerPress.name+" Game Object Clicked! x:"+pointData.pressPosition.x+" y:"+pointData.pressPosition.y);
        if (pointData.button==PointerEventData.InputButton.Left) {
            // Days of a Parkinson study plan do not react to clicks.
            if (UserDataSaver.instance.choosenUser.patient.UsedTherapyPlanKind==HA_Patient.TherapyPlanKind.pkParkinsonStudy) {
                return;
            }
            Shape shape=pointData.pointerClick.GetComponent<Shape>();
            if (shape!=null) {
                // The last highlighted shape is kept on the menu, so its outline goes back to gray
                // with width 1 before the new shape gets a black outline of width 2.
                if (clickMenu.lastClickedShape!=null) {
                    clickMenu.lastClickedShape.settings.outlineColor=Color.gray;
                    clickMenu.lastClickedShape.settings.outlineSize=1f;
                }
                shape.settings.outlineColor=Color.black;
                shape.settings.outlineSize=2f;
                clickMenu.lastClickedShape=shape;
            }

            // Passes the pressed object's name to the menu; slot frames carry their index or
            // EMPTY_SLOT, as set in DrawEntry. The menu is moved onto the pressed object only when
            // SetupMenu returns true.
            if (clickMenu.SetupMenu(pointData.pointerPress.name,currentEntry)) {
                Vector2 pos=pointData.pointerPress.GetComponent<RectTransform>().GetPosition(CoordinateSystem.AsChildOfCanvas);
                clickMenu.GetComponent<RectTransform>().SetPosition(pos,CoordinateSystem.AsChildOfCanvas);
            }
        }
    }


    public void InitializeModule(TherapyPlanData.TherapyPlanDayEntry dayEntry, CultureInfo currentCulture, GameObject aClickMenu, float[] aMaxActivity) {
        InitializeImages();
        currentEntry=dayEntry;
        // Days after fixPlanStartDate plus DAYPLAN_NUM_ENTRIES are calendar dates. Earlier days,
        // including that boundary day itself, are numbered plan days.
        isDateEntry=dayEntry.TheDay>TherapyPlanData.fixPlanStartDate.AddDays(TherapyPlanData.DAYPLAN_NUM_ENTRIES);
        this.myCulture=currentCulture;
        clickMenu=aClickMenu.GetComponent<ModuleChoiceRightclickMenuScript>();
        maxActivity=aMaxActivity;
        DrawEntry();
    }

    public void DrawEntry() {
        // Plan days can always be changed, while dated days can be changed only from today onward;
        // locked days get a light gray fill.
        canChange=!isDateEntry || currentEntry.TheDay>=DateTime.Now.Date;
        foreach (var item in frameShapes) {
            item.settings.fillColor=canChange ? Color.white : new Color(0.9f,0.9f,0.9f);
        }
        // Full bar size: the bars are 8 wide and grow up to 44 high.
        Vector2 barSize=new Vector2(8,44);

        if (isDateEntry) {
            string dateFormat=myCulture.DateTimeFormat.ShortDatePattern;
            // Strips the year from the culture's short date pattern, so dd.MM.yyyy becomes dd.MM.
            // and M/d/yyyy becomes M/d/; the separator next to the year remains.
            int n=dateFormat.IndexOf("yyyy");
            if (n>= 0) {
                dateFormat=dateFormat.Remove(n,4);
            } else {
                n=dateFormat.IndexOf("yy");
                if (n>=0) {
                    dateFormat=dateFormat.Remove(n,2);
                }
            }
            // abbreviated day name
            string day = myCulture.DateTimeFormat.GetDayName(currentEntry.TheDay.DayOfWeek);
            // For Korean speech, the label shows month/day followed by the first character of the
            // day name. Other languages show the first two characters of the day name and the
            // shortened date.
            if (UserDataSaver.instance.choosenUser.patient.speech=="ko-KR") {
                day=day.Remove(1);
                dayLabel.text=string.Format("{0}/{1} {2}",currentEntry.TheDay.Month,currentEntry.TheDay.Day,day);
            } else {
                day=day.Remove(2,day.Length-2);
                dayLabel.text=day+" "+currentEntry.TheDay.ToString(dateFormat);
            }
            switch (currentEntry.TheDay.DayOfWeek) {
            case DayOfWeek.Sunday:
                dayLabel.color=new Color(0.8f,0f,0f);
                break;
            case DayOfWeek.Saturday:
                dayLabel.color=Color.gray;
                break;
            default:
                dayLabel.color=Color.black;
                break;
            }
        } else {
            // Plan days are numbered from 1: the start date itself gives 1, and two days later
            // gives 3.
            int nDay=System.Convert.ToInt32((currentEntry.TheDay-TherapyPlanData.fixPlanStartDate).TotalDays)+1;
            dayLabel.text=string.Format(TextParser.Instance.GetValue("DayPlanLabel"),nDay);
            dayLabel.color=Color.black;
        }
        for (int i=0;i<moduleImages.Length;i++) {
            // Slots up to the entry count show a module. The remaining slots are reset to
            // EMPTY_SLOT, a transparent image and hidden bars.
            if (i<currentEntry.Count) {
                frames[i].name=string.Empty+i;
                GlobalConst.HA_TrainModule myModule=currentEntry.GetTherapyPlanEntry(i).Module;
                moduleImages[i].sprite=GlobalConst.GetModuleSprite(myModule);
                moduleImages[i].color=HABranding.mainColor;
                // Modules with a train recommendation get their frame background tinted with the
                // brand color at 0.2 saturation.
                if (UserDataSaver.instance.trainRecommendations!=null
                    && UserDataSaver.instance.trainRecommendations.ContainsKey(myModule)
                    && UserDataSaver.instance.trainRecommendations[myModule]!=null) {
                    moduleImages[i].transform.parent.GetComponent<Image>().color=ColorCalc.SetSaturation(HABranding.mainColor,0.2f);
                }
                TherapyPlanData.TherapyPlanEntry theEntry=currentEntry.GetTherapyPlanEntry(i);
                // The activity bar scales activity against the module's maximum and is capped at
                // full height, so activity 30 with a maximum of 60 gives 22 of 44. A zero activity
                // or a zero maximum hides the bar, which also avoids dividing by zero.
                if (theEntry.Activity==0f || maxActivity[(int)theEntry.Module]==0f) {
                    activityBar[i].gameObject.SetActive(false);
                } else {
                    activityBar[i].gameObject.SetActive(true);
                    float sy=Mathf.Min(barSize.y,(barSize.y*theEntry.Activity)/maxActivity[(int)theEntry.Module]);
                    activityBar[i].SetSize(new Vector2(barSize.x,sy),CoordinateSystem.IgnoreAnchorsAndPivot);
                }
                // The duration bar shows executed against planned training time, so 5 executed out
                // of 20 planned gives 11 of 44. An overrun is capped at 44, and the bar is hidden
                // when nothing was executed or no time was planned.
                if (theEntry.ExecutedTrainDuration==0 || theEntry.TrainDuration<=0) {
                    durationBar[i].gameObject.SetActive(false);
                } else {
                    durationBar[i].gameObject.SetActive(true);
                    float sy=Mathf.Min(barSize.y,(barSize.y*theEntry.ExecutedTrainDuration)/theEntry.TrainDuration);
                    durationBar[i].SetSize(new Vector2(barSize.x,sy),CoordinateSystem.IgnoreAnchorsAndPivot);
                }
            } else {
                frames[i].name="EMPTY_SLOT";
                moduleImages[i].sprite=null;
                moduleImages[i].color=new Color(0f,0f,0f,0f);
                activityBar[i].gameObject.SetActive(false);
                durationBar[i].gameObject.SetActive(false);
            }
        }
    }

    public void OnBeginDrag(BaseEventData pointerEventData) {
        if (parentScrollRect!=null) {
            // Hands the drag start to the ScrollRect, so a drag that starts on a day scrolls the
            // calendar.
            ExecuteEvents.Execute<IBeginDragHandler>(parentScrollRect.gameObject,pointerEventData,ExecuteEvents.beginDragHandler);
            passingEvent=true;
        }
    }

    public void OnDrag(BaseEventData pointerEventData) {
        if (passingEvent) {
            ExecuteEvents.Execute<IDragHandler>(parentScrollRect.gameObject,pointerEventData,ExecuteEvents.dragHandler);
        }         
    }

    public void OnEndDrag(BaseEventData pointerEventData) {
        if (parentScrollRect!=null) {
            // Ends the forwarded drag and stops OnDrag from forwarding further moves.
            ExecuteEvents.Execute<IEndDragHandler>(parentScrollRect.gameObject,pointerEventData,ExecuteEvents.endDragHandler);
            passingEvent=false;
        }
    }

    public void OnScroll(BaseEventData pointerEventData) {
        if (parentScrollRect!=null) {
            // Scroll events are passed on to the ScrollRect whenever one was found.
            ExecuteEvents.Execute<IScrollHandler>(parentScrollRect.gameObject,pointerEventData,ExecuteEvents.scrollHandler);
        }
    }

}
