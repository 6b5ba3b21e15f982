/*
 * Editor row for one map cell. Init fills an area-type dropdown with one numbered option per
 * AreaType value and a shape dropdown with options 0 to 3, then tints the background by the chosen
 * area type. The getters and setters read and write the dropdown indexes directly.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class MapCellPrefab : MonoBehaviour
{
    public Image Bg;

    public List<Color> colors = new List<Color>();

    public TMP_Dropdown AreaType;
    
    public TMP_Dropdown Shape;

    private int shapeCount = 4;
    public void Init()
    {
        int numNames = Enum.GetValues(typeof(AreaType)).Length;
        List<TMP_Dropdown.OptionData> list = new List<TMP_Dropdown.OptionData>();
        for (int i = 0; i < numNames; i++)
        {
            list.Add(new TMP_Dropdown.OptionData
            {
                text = i.ToString()
            });
        }

        AreaType.ClearOptions();
        AreaType.AddOptions(list);
        
        List<TMP_Dropdown.OptionData> shapeList = new List<TMP_Dropdown.OptionData>();
        for(int i=0;i<shapeCount;i++)
        {
            shapeList.Add(new TMP_Dropdown.OptionData
            {
                text = i.ToString()
            });
        }

        Shape.ClearOptions();
        Shape.AddOptions(shapeList);

        // Index v picks colors[v]; an index past the list leaves the color unchanged.
        AreaType.onValueChanged.AddListener((v) =>
        {
            if (v < colors.Count)
            {
                Bg.color = colors[v];
            }
        });
        
        // Applies the tint for the current value, since the listener was added after that value
        // was set.
        AreaType.onValueChanged.Invoke(AreaType.value);
    }
    public AreaType GetAreaType()
    {
        // The option index is cast straight to AreaType.
        return (AreaType)AreaType.value;
    }

    public int GetShapeType()
    {
        return Shape.value;
    }

    public void SetAreaType(int index)
    {
        AreaType.value = index;
    }
    public void SetShape(int index)
    {
        Shape.value = index;
    }
}
