/*
 * Shows a grid-change badge: Init finds the child image and text, which SetData then fills with a
 * signed count and a team color.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class LossGridEffect : MonoBehaviour
{
    public Color RedColor;
    public Color BlueColor;


    private Image cubeImage;
    private TMP_Text text;

    public void Init()
    {
        cubeImage = GetComponentInChildren<Image>(true);
        text = GetComponentInChildren<TMP_Text>(true);
    }

    public void SetData(Team t, int num,bool add = false)
    {
        // num 3 with add false shows -3; any non-blue team gets RedColor.
        text.text = string.Format("{0}{1}",(add ? "+" : "-"), num);
        cubeImage.color = t == Team.TeamBlue ? BlueColor : RedColor;
    }
}
