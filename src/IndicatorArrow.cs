/*
 * Manages named on-screen arrows. Static helpers create, update and remove arrows through the
 * GameSpace.instance.indicatorArrows dictionary, keyed by name. Each arrow's Update copies its
 * stored position and rotation onto its RectTransform every frame. When oscillate is set, the
 * arrow also slides back and forth along the direction it points.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.UI;

public class IndicatorArrow : MonoBehaviour
{
    [System.NonSerialized]
    public Vector3 position = Vector3.zero;
    [System.NonSerialized]
    public float rotation = 0;
    [System.NonSerialized]
    public float OFFSET = 0f;
    [System.NonSerialized]
    public float AMPLITUDE = 10f;
    [System.NonSerialized]
    public float SPEED = 0.2f;
    [System.NonSerialized]
    public bool oscillate = true;

    private int updateCount;

    private RectTransform rectTransform;

    private Image image;

    /// <summary>
    /// If the name is already registered, the existing arrow is returned and the oscillate argument
    /// is ignored. Otherwise the prefab is instantiated under the flat canvas, its local scale is
    /// reset to 1, and the new arrow is registered under the name.
    /// </summary>
    static public IndicatorArrow Create(string name, bool oscillate)
    {
        IndicatorArrow arrow;
        if (!GameSpace.instance.indicatorArrows.TryGetValue(name, out arrow))
        {
            arrow = Object.Instantiate(GameSpace.instance.indicatorArrowPrefab).GetComponent<IndicatorArrow>();
            arrow.transform.SetParent(GameSpace.instance.flatCanvas.transform);
            arrow.transform.localScale = new Vector3(1, 1, 1);
            arrow.name = name;
            GameSpace.instance.indicatorArrows[name] = arrow;
            arrow.oscillate = oscillate;
            return arrow;
        }
        return arrow;
    }

    static public bool Exists(string name)
    {
        return GameSpace.instance.indicatorArrows.ContainsKey(name);
    }

    static public void Destroy(string name)
    {
        IndicatorArrow arrow;
        if (GameSpace.instance.indicatorArrows.TryGetValue(name, out arrow))
        {
            GameSpace.instance.indicatorArrows.Remove(name);
            Object.Destroy(arrow.gameObject);
        }
    }

    static public void SetPosition(string name, Vector3 pos)
    {
        IndicatorArrow arrow;
        // TryGetValue leaves arrow null when the name is unknown, so the setters quietly do
        // nothing for missing arrows.
        GameSpace.instance.indicatorArrows.TryGetValue(name, out arrow);
        if (arrow != null)
            arrow.position = pos;
    }

    static public void SetRotation(string name, float val)
    {
        IndicatorArrow arrow;
        GameSpace.instance.indicatorArrows.TryGetValue(name, out arrow);
        if (arrow != null)
            arrow.rotation = val;
    }

    static public void SetColor(string name, Color c)
    {
        IndicatorArrow arrow;
        GameSpace.instance.indicatorArrows.TryGetValue(name, out arrow);
        if (arrow != null)
            arrow.SetColor(c);
    }

    void Awake()
    {
        rectTransform = this.transform as RectTransform;
        image = GetComponent<Image>();
    }

    private void Update()
    {
        Vector3 newPosition;
        if (oscillate)
        {
            // The offset swings between OFFSET and OFFSET + AMPLITUDE as the frame count grows;
            // with the defaults, frame 0 gives 0 + (0 + 1) / 2 * 10 = 5.
            float offset = OFFSET + (Mathf.Sin((updateCount * SPEED)) + 1) / 2 * AMPLITUDE;
            newPosition = new Vector3(position.x + Mathf.Cos(rotation) * offset, position.y + Mathf.Sin(rotation) * offset, 0);
        }
        else
        {
            newPosition = position;
        }
        // rotation is in radians: Cos and Sin use it directly above, and here it is converted to
        // degrees for the Z euler angle.
        this.transform.eulerAngles = new Vector3(0, 0, rotation * (180.0f / Mathf.PI));
        rectTransform.anchoredPosition3D = newPosition;
        updateCount = updateCount + 1;
    }


    public void SetColor(Color c)
    {
        image.color = c;
    }
}
