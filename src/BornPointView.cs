/*
 * Edits one spawn point through two text fields, with a delete button that destroys this row.
 * SetText fills the fields from a position, and GetVector2 parses them back, returning zero if
 * either field fails to parse.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

public class BornPointView : MonoBehaviour
{
    public TMPro.TMP_InputField Xinput;

    public TMPro.TMP_InputField Yinput;

    public Button DeleteButton;

    public void Start()
    {
        DeleteButton.onClick.AddListener(() =>
        {
            Destroy(this.gameObject);
        });
    }

    public void SetText(Vector2_S pos)
    {
        Xinput.text = pos.x.ToString();
        Yinput.text = pos.y.ToString();
    }

    public Vector2_S GetVector2()
    {
        try
        {
            return new Vector2_S(float.Parse(Xinput.text), float.Parse(Yinput.text));
        }
        catch (Exception)
        {
            return Vector2_S.zero;
        }
    }
}
