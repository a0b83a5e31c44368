// Stands in for NGUI 2.x (global namespace): widgets whose size is their transform's scale, placed
// about their pivot; labels, textures, grids, checkboxes, event listeners, roots that scale to the
// screen, the UI camera's raycast and its messages (OnClick, OnHover). Nothing is drawn.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

public static class NGUITools
{
    public static GameObject AddChild(GameObject parent)
    {
        var go = new GameObject();
        go.layer = parent.layer;
        go.transform.parent = parent.transform;
        return go;
    }

    public static Camera FindCameraForLayer(int layer)
    {
        foreach (var cam in GameObject.Active<Camera>())
            if (cam.enabled && (cam.cullingMask & (1 << layer)) != 0) return cam;
        return null;
    }
}

public static class NGUIMath
{
    // The box around every active widget under content, in relativeTo's space.
    public static Bounds CalculateRelativeWidgetBounds(Transform relativeTo, Transform content)
    {
        var widgets = content.GetComponentsInChildren<UIWidget>(false);
        if (widgets.Length == 0) return new Bounds(Vector3.zero, Vector3.zero);
        Bounds b = new Bounds(relativeTo.InverseTransformPoint(widgets[0].transform.TransformPoint(widgets[0].LocalMin)), Vector3.zero);
        foreach (var w in widgets)
        {
            b.Encapsulate(relativeTo.InverseTransformPoint(w.transform.TransformPoint(w.LocalMin)));
            b.Encapsulate(relativeTo.InverseTransformPoint(w.transform.TransformPoint(w.LocalMin + new Vector3(1f, 1f, 0f))));
        }
        return b;
    }
}

public class UIWidget : MonoBehaviour
{
    public enum Pivot { TopLeft, Top, TopRight, Left, Center, Right, BottomLeft, Bottom, BottomRight }

    public Pivot pivot = Pivot.Center;
    public int depth;
    public Color color = new Color(1f, 1f, 1f, 1f);

    // The lower left corner of the widget's unit square in its own space, set by the pivot.
    internal Vector3 LocalMin
    {
        get { int p = (int)pivot; return new Vector3(-(p % 3) * 0.5f, (p / 3) * 0.5f - 1f, 0f); }
    }
}

public class UITexture : UIWidget
{
    public Texture mainTexture;
    public Shader shader;
    public Rect uvRect = new Rect(0f, 0f, 1f, 1f);
}

public class UIFont
{
    public int size;
}

public class UILabel : UIWidget
{
    public enum Effect { None, Shadow }

    public UIFont font;
    public string text = "";
    public Effect effectStyle;
    public bool multiLine = true;
    public int lineWidth;

    // Sizes the label to its text: a character is half the font size wide, and a line longer than
    // lineWidth wraps.
    public void MakePixelPerfect()
    {
        float width = text.Length * font.size * 0.5f;
        int lines = 1;
        if (multiLine && lineWidth > 0 && width > lineWidth)
        {
            lines = (int)Math.Ceiling(width / lineWidth);
            width = lineWidth;
        }
        transform.localScale = new Vector3(width, lines * font.size, 1f);
    }
}

public class UIPanel : MonoBehaviour
{
}

public class UIRoot : MonoBehaviour
{
    public enum Scaling { PixelPerfect, FixedSize }

    public static List<UIRoot> list = new List<UIRoot>();
    public Scaling scalingStyle;
    public int minimumHeight = 320;
    public int maximumHeight = 1536;

    internal override void Awake() { list.Add(this); }
    internal override void OnDestroy() { list.Remove(this); }

    // The screen's height within the allowed heights, the minimum winning, spans 2 world units.
    internal override void Update()
    {
        float scale = 2f / Math.Max(Math.Min(Screen.height, maximumHeight), minimumHeight);
        transform.localScale = new Vector3(scale, scale, scale);
    }
}

public class UIGrid : MonoBehaviour
{
    public float cellHeight = 200f;

    // The active direct children in a column, one cell apart, from the grid's origin down.
    public void Reposition()
    {
        int i = 0;
        foreach (Transform child in transform)
            if (child.gameObject.activeSelf)
                child.localPosition = new Vector3(0f, -cellHeight * i++, child.localPosition.z);
    }
}

public class UICheckbox : MonoBehaviour
{
    public delegate void OnStateChange(UICheckbox sender, bool state);

    public OnStateChange onStateChange;
    public GameObject eventReceiver;
    public string functionName;
    private bool m_Checked;

    public bool isChecked
    {
        get { return m_Checked; }
        set
        {
            if (value == m_Checked) return;
            m_Checked = value;
            if (onStateChange != null) onStateChange(this, value);
        }
    }

    private void OnClick()
    {
        isChecked = !isChecked;
    }
}

public class UIEventListener : MonoBehaviour
{
    public delegate void VoidDelegate(GameObject go);
    public delegate void BoolDelegate(GameObject go, bool state);

    public VoidDelegate onClick, onDoubleClick;
    public BoolDelegate onPress, onHover;

    private void OnClick() { if (onClick != null) onClick(gameObject); }
    private void OnHover(bool over) { if (onHover != null) onHover(gameObject, over); }

    public static UIEventListener Get(GameObject go)
    {
        return go.GetComponent<UIEventListener>() ?? go.AddComponent<UIEventListener>();
    }
}

public class UICamera : MonoBehaviour
{
    public static Camera currentCamera;

    // The front-most (lowest z) enabled collider under the screen point, among the layers that a
    // UI camera draws.
    public static bool Raycast(Vector3 inPos, ref RaycastHit hit)
    {
        Collider best = null;
        Camera bestCam = null;
        float bestZ = float.MaxValue;
        foreach (var ui in GameObject.Active<UICamera>())
        {
            var cam = ui.GetComponent<Camera>();
            if (!ui.enabled || cam == null || !cam.enabled) continue;
            foreach (var c in GameObject.Active<Collider>())
            {
                if (!c.enabled || (cam.cullingMask & (1 << c.gameObject.layer)) == 0) continue;
                Bounds b = c.bounds;
                Vector3 lo = cam.WorldToScreenPoint(b.min), hi = cam.WorldToScreenPoint(b.max);
                if (inPos.x < lo.x || inPos.x > hi.x || inPos.y < lo.y || inPos.y > hi.y) continue;
                if (b.center.z >= bestZ) continue;
                best = c;
                bestCam = cam;
                bestZ = b.center.z;
            }
        }
        if (best == null) return false;
        currentCamera = bestCam;
        hit.collider = best;
        return true;
    }

    // Sends a message as NGUI does: each enabled behaviour of the object with a method of that name
    // gets it.
    public static void Notify(GameObject go, string funcName, object obj)
    {
        const BindingFlags Methods = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        foreach (MonoBehaviour mb in go.GetComponents(typeof(MonoBehaviour)))
            for (var t = mb.GetType(); mb.enabled && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                var m = t.GetMethod(funcName, Methods);
                if (m == null) continue;
                m.Invoke(mb, m.GetParameters().Length == 0 ? null : new[] { obj });
                break;
            }
    }
}
