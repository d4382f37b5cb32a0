/*
 * Drives one letter cell of the crossword grid, handling its text, visibility, outline, fill
 * colour and clicks. A cell where words cross keeps one (word, letter) position for each word.
 * Each click reports the next position in turn through OnButtonClicked. While Marked is set,
 * Update makes the fill blink. SetFillColor ends the blinking and shows a green or red result
 * tint.
 */
using System.Collections.Generic;
using System;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Shapes2D;

public class VISPCrosswordLetterScript : MonoBehaviour
    {
    [SerializeField]
    public TextMeshProUGUI letterText = null;

    private CanvasGroup cg;

    /// <summary>
    /// The outline colour also serves as the active-word flag read by ActiveWord.
    /// </summary>
    private Color letterFrameColorActiveWord        = Color.black;
    private Color letterFrameColorInactiveWord      = Color.gray;
    private float outlineWidthActiveWord            = 3;
    private float outlineWidthInactiveWord          = 2;

    private List<HA.Tuple<int, int>> shapePosition    = new List<HA.Tuple<int, int>>();
    private Button btn                          = null;

    private Shape shape                         = null;
    private bool marked                         = false;
    public int row                              = -1;
    public int col                              = -1;

    public bool Marked
    {
        get => marked;
        set
        {
            marked = value;
            // Setting the flag either way resets the fill to white, so blinking restarts from
            // white.
            shape.settings.fillColor = Color.white;
        }
    }

    public bool ActiveWord
    {
        get => shape.settings.outlineColor == letterFrameColorActiveWord;
        set
        { 
            shape.settings.outlineColor = value ? letterFrameColorActiveWord   : letterFrameColorInactiveWord;
            shape.settings.outlineSize  = value ? outlineWidthActiveWord       : outlineWidthInactiveWord;
        }
    }

    public void SetFillColor(bool correct)
        { 
            marked = false;
            if (correct)
            {
                shape.settings.fillColor = ColorCalc.SetSaturation(Color.green, 0.25f);
            }
            else
            {
                shape.settings.fillColor = ColorCalc.SetSaturation(Color.red, 0.25f);
            }
        }

    public Action<int, int> OnButtonClicked = null;

    private bool isVisible = false;

    public bool Visible
    {
        get => isVisible;
        set
        {
            isVisible = value;
            cg.alpha = isVisible ? 1 : 0;
            btn.interactable = isVisible;
        }
    }    
    
    /// <summary>
    /// Caches the CanvasGroup, Button and Shape; Visible, Marked and ActiveWord use them and need
    /// Awake to have run.
    /// </summary>
    private void Awake()
    {
        cg  = GetComponent<CanvasGroup>();
        btn = GetComponent<Button>();
        btn.onClick.RemoveAllListeners();
        btn.onClick.AddListener(() => {
            if(OnButtonClicked != null && shapePosition != null && shapePosition.Count > 0)
            {
                // Wraps the index so that repeated clicks on a crossing cell cycle through its
                // words.
                currentShapePosition = currentShapePosition % shapePosition.Count;
            }
            var pos = shapePosition[currentShapePosition++];

            OnButtonClicked(pos.a, pos.b);
        });
        shape = GetComponent<Shape>();
    }

    private int currentShapePosition                    = 0;

    public void AddShapePosition(int wordIdx, int letterIdx)
    {
        var pos = new HA.Tuple<int, int>(wordIdx, letterIdx);
        shapePosition.Add(pos);
        // Points at the newest position, so the first click reports the last word added and the
        // next click wraps to index 0.
        currentShapePosition = shapePosition.Count - 1;
    }

    public char Letter
    {
        get
        {
            // An empty cell returns '\0' rather than indexing an empty string.
            if (string.IsNullOrEmpty(letterText.text))
            {
                return '\0';
            }
            return letterText.text[0];
        }
        set
        {
            letterText.text = value.ToString();
            // The square placeholder is drawn grey with a left margin of 3 to mark an empty field.
            bool clearCW = value == VISPConst.SQUARE_ICON[0];
            letterText.color = clearCW ? Color.gray : Color.black;
            var m = Vector4.zero;
            if (clearCW)
            {
                m.x = 3;
            }
            letterText.margin = m;
        }
    }


    void Start()
    {
        shape.settings.fillColor = Color.white;
    }

    private DateTime lastBlinkStateChange   = DateTime.MinValue;
    private float blinkSeconds              = 1;

    void Update()
    {
        if(marked) {
            // Toggles the fill only after more than blinkSeconds have passed, giving one colour
            // change per second.
            if((DateTime.Now - lastBlinkStateChange).TotalSeconds > blinkSeconds)
            {
                shape.settings.fillColor = shape.settings.fillColor == Color.white ? ColorCalc.SetSaturation(HABranding.mainColor, 0.25f) : Color.white;
                lastBlinkStateChange = DateTime.Now;
            }
        }
    }
}
