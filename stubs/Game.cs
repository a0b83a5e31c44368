// Stands in for the game's own classes (global namespace) that the add-on reads: the ability bar,
// the window manager and its windows, the key bindings and control names, and the options window's
// manager, sliders, tags and tooltips. The game's reactions (an ability or item used, a tooltip or
// a message box shown) print a line.
using System;
using System.Collections.Generic;
using UnityEngine;

public class UIAbilityBar : MonoBehaviour
{
    public static UIAbilityBar Instance;
    // The party member whose buttons the bar shows; the host selects it.
    internal static GameObject s_Selected;

    internal override void Awake() { Instance = this; }

    public static GameObject GetSelectedForBars() { return s_Selected; }

    public void HideSubrow(int level)
    {
        foreach (var set in GetComponentsInChildren<UIAbilityBarButtonSet>(true))
            if (set.SubLevel == level) set.gameObject.SetActive(false);
    }
}

public class UIAbilityBarButtonSet : MonoBehaviour
{
    public int SubLevel;
    public UILabel Label;

    public bool Active { get { return gameObject.activeSelf; } }
    public int ButtonCount { get { return Buttons.Length; } }
    public UIAbilityBarButton GetButtonByIndex(int i) { return Buttons[i]; }

    private UIAbilityBarButton[] Buttons { get { return GetComponentsInChildren<UIAbilityBarButton>(true); } }
}

public class UIAbilityBarButton : MonoBehaviour
{
    public bool Disabled;
    public UITexture Icon;
    public UILabel Label;
    public UIAbilityBarButtonSet Owner;
    public UIAbilityBarButtonSet[] SubrowSets;
    public GenericAbility TargetAbility;
    public Item TargetAnyItem;

    public bool ActionIsSubrowWithContent()
    {
        return SubrowSets != null && Array.Exists(SubrowSets, s => s != null && s.ButtonCount > 0);
    }

    // Uses the ability or item, or shows the sub-row.
    public void Trigger()
    {
        if (ActionIsSubrowWithContent())
            foreach (var s in SubrowSets) s.gameObject.SetActive(true);
        else
            Debug.Log("Game: " + UIAbilityBar.GetSelectedForBars().name + " uses " +
                (TargetAbility != null ? TargetAbility.Name() : TargetAnyItem.Name));
    }
}

public class GenericAbility
{
    private readonly string m_Name;
    public GenericAbility(string name) { m_Name = name; }
    public string Name() { return m_Name; }
}

public class Item
{
    public string Name;
}

public class UIWindowManager : MonoBehaviour
{
    public static UIWindowManager Instance;
    // The open windows in the order they opened; the last has the focus.
    private readonly List<UIHudWindow> m_Windows = new List<UIHudWindow>();

    internal override void Awake() { Instance = this; }

    public bool IsFocused(UIHudWindow window)
    {
        return m_Windows.Count > 0 && m_Windows[m_Windows.Count - 1] == window;
    }

    public void ShowWindow(UIHudWindow window)
    {
        m_Windows.Remove(window);
        m_Windows.Add(window);
        window.gameObject.SetActive(true);
    }

    public void HideWindow(UIHudWindow window)
    {
        m_Windows.Remove(window);
        window.gameObject.SetActive(false);
    }

    public static void ShowMessageBox(UIMessageBox.ButtonStyle style, string title, string text)
    {
        Debug.Log("Game: message box " + title + ": " + text);
    }
}

public class UIMessageBox
{
    public enum ButtonStyle { OK }
}

public class UIHudWindow : MonoBehaviour
{
    public bool PausesGame, HidesHud, DimsBackground, EatsKeyInput, EatsMouseInput, MessageBox;
}

public class UIConversationManager : UIHudWindow
{
}

public enum MappedControl
{
    Pause, SelectAll, PreviousCharacter, NextCharacter, QuickSave, PreviousTarget, NextTarget,
    GameMenu, Stop, Highlight, Inventory, UIPanLeft, UIPanRight, UIPanForward, UIPanBack,
}

public static class MappedInput
{
    // The game's names, by MappedControl; an empty one has none.
    private static readonly string[] s_Names = {
        "Pause", "Select Party", "Previous Character", "Next Character", "Quicksave", "Previous Target",
        "Next Target", "Game Menu", "Stop", "", "Inventory", "Pan Left", "Pan Right", "Pan Forward", "Pan Back",
    };

    public static string GetControlName(MappedControl control) { return s_Names[(int)control]; }
}

public static class GameState
{
    public static ControlMapping Controls;
}

// The keys bound to each command, indexed by MappedControl.
public class ControlMapping
{
    public List<KeyControl>[] Controls;
}

public class KeyControl
{
    public KeyCode KeyCode;
    public bool CtrlKey, ShiftKey, AltKey;
}

public class UIOptionsManager : MonoBehaviour
{
    public static UIOptionsManager Instance;
    public UIOptionsSliderGroup QualitySlider, GammaSlider, FrameRateMaxSlider;
    public GameObject[] Pages;
    public GameObject Window;

    internal override void Awake() { Instance = this; }
}

public class UIOptionsSliderGroup : MonoBehaviour
{
    public UIOptionsSlider Slider;
    public UILabel NumberLabel;
    public Action<UIOptionsSliderGroup, int> OnChanged;
    public float NumberMultiplier = 1f, NumberAdd;
    public GUIDatabaseString FormatString;

    // The number shows the setting scaled, offset and formatted.
    internal override void Update()
    {
        NumberLabel.text = string.Format(FormatString.GetText(), Slider.Setting * NumberMultiplier + NumberAdd);
    }
}

// A slider with Range settings, 0 to Range - 1.
public class UIOptionsSlider : MonoBehaviour
{
    public int Range = 2;
    public string[] SpotTooltipStrings;
    public Action<UIOptionsSlider, int> OnChanged;
    private int m_Setting;

    public int Setting
    {
        get { return m_Setting; }
        set
        {
            value = Mathf.Clamp(value, 0, Range - 1);
            if (value == m_Setting) return;
            m_Setting = value;
            if (OnChanged != null) OnChanged(this, value);
        }
    }
}

public class GUIDatabaseString
{
    // The game's format strings; any other id formats a plain number.
    private static readonly string[] s_Formats = { "{0:0.0}", "{0} fps" };

    public int StringID = -1;

    public string GetText() { return StringID >= 0 && StringID < s_Formats.Length ? s_Formats[StringID] : "{0}"; }
}

// Which of the game's settings a row or slider stands for.
public class UIOptionsTag : MonoBehaviour
{
    public UICheckbox Checkbox;
    public UILabel Label;
}

public class UIOptionsSliderTag : MonoBehaviour
{
}

// Keeps a label on the game's string.
public class GUIStringLabel : MonoBehaviour
{
    public string Text;

    internal override void Update() { GetComponent<UILabel>().text = Text; }
}

public class UIOptionsTooltipTrigger : MonoBehaviour
{
    public string Text;

    private void OnHover(bool over) { if (over) UIOptionsTooltip.Show(Text); }
}

// Swaps a row's sprites as the mouse comes and goes; there is nothing to draw here.
public class UIMultiSpriteImageButton : MonoBehaviour
{
}

public static class UIOptionsTooltip
{
    public static void Show(string text) { Debug.Log("Game: tooltip: " + text); }
}

// Applies its root's new heights at once rather than on the next update.
public class UIResolutionScaler : MonoBehaviour
{
    public void Apply() { GetComponent<UIRoot>().Update(); }
}
