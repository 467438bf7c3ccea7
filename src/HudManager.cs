/*
 * Drives a Unity UI canvas from EventDispatcher events. It places one durability slider per
 * machine identifier above that machine, sets an overall durability slider and shows the stage
 * timer as mm:ss. Start builds the slider dictionary and subscribes the handlers; each slider is
 * created once and then reused for later show, update and hide calls.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;


public class HudManager : MonoBehaviour
{
    [Header("Machines Durability Bar")]
    [SerializeField] float yOffset = 0.65f;

    [Header("Durability Bar")]
    [SerializeField] Slider durabilitySlider;

    [Header("StageTimer")]
    [SerializeField] Text uiTimer;


    // Vars
    Dictionary<string, GameObject> _repairSliders;
    GameObject durabilitySliderPrefab;
    Canvas canvas;

    private void Awake()
    {
        canvas = GetComponent<Canvas>();
    }

    private void Start()
    {
        _repairSliders = new Dictionary<string, GameObject>();
        EventDispatcher.instance.ShowDurabilitySliderHandler += ShowDurabilitySlider;
        EventDispatcher.instance.HideDurabilitySliderHandler += HideDurabilitySlider;
        EventDispatcher.instance.TotalDurabilitySliderHandler += ChangeTotalDurabilityBar;
        EventDispatcher.instance.StageTimerHandler += ChangeStageTimerValue;
        durabilitySliderPrefab = Resources.Load("Prefabs/DurabilityBar") as GameObject;
    }

    private void WorldToScreenLocalPos(Vector3 worldPosition, RectTransform parent, RectTransform child, Camera camera)
    {
        // The world point is projected to the screen and then mapped into the parent's local
        // space, both with the canvas camera.
        Vector2 screenPos = RectTransformUtility.WorldToScreenPoint(camera, worldPosition);
        Vector2 localPos;
        RectTransformUtility.ScreenPointToLocalPointInRectangle(parent, screenPos, camera, out localPos);
        child.anchoredPosition = localPos;
    }

    public void ShowDurabilitySlider(string identifier, float value,Transform machineTransform)
    {
        
        if (!_repairSliders.ContainsKey(identifier))
        {
            // The position is worked out only when the slider is first created, so it does not
            // follow a machine that moves later.
            Vector3 spawnPos = new Vector3(machineTransform.position.x,machineTransform.position.y + yOffset,machineTransform.position.z);
            // The slider is spawned as a child of this canvas, then moved to the projected spot on
            // the next line.
            _repairSliders.Add(identifier, Instantiate(durabilitySliderPrefab, this.gameObject.transform.position, Quaternion.identity, this.gameObject.transform));
            WorldToScreenLocalPos(spawnPos, this.gameObject.transform as RectTransform, _repairSliders[identifier].transform as RectTransform,canvas.worldCamera);
        }
        _repairSliders[identifier].GetComponent<Slider>().value = value;
        _repairSliders[identifier].SetActive(true);
    }

    public void HideDurabilitySlider(string identifier)
    {
        // Unknown identifiers are ignored, so hiding a slider that was never shown does nothing.
        if (_repairSliders.ContainsKey(identifier))
        {
            _repairSliders[identifier].SetActive(false);
        }
    }
    public void ChangeTotalDurabilityBar(float value)
    {
        durabilitySlider.value = value;
    }
    public void ChangeStageTimerValue(float value)
    {
        // The time is cut to whole seconds; for example, 125.7 gives 2 and 5, shown as "02:05",
        // and minutes can go past 59.
        int minutes = ((int)value) / 60;
        int seconds = ((int)value) % 60;
        uiTimer.text = minutes.ToString("00") + ":" + seconds.ToString("00");

    }

}
