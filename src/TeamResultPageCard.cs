/*
 * Shows one team's end-of-match result. SetData fills the text fields and spawns that team's
 * result character through SetCharacter, and ChangeState then marks win or defeat and drives the
 * character's matching animation state. ChangeState reads characterState, so it has to come after
 * SetData. The spawned character has no parent, so OnDestroy removes it together with the card.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class TeamResultPageCard : MonoBehaviour
{
   public Sprite[] StateSprites;  
   public Image StateImage;
   public Image Light;
   public Image WinIcon;
    public RawImage CharacterImage;
    public TMP_Text TeamNameText;
    public TMP_Text RateText;
    public TMP_Text GridCountText;
    public TMP_Text KillCountText;
    public TMP_Text PropCountText;
    private AbCharacterResultState characterState;
   
    public void ChangeState(bool isWin)
    {
        WinIcon.gameObject.SetActive(isWin);
        // Index 0 is the win sprite and index 1 the defeat sprite, so at least two entries are
        // needed.
        StateImage.sprite = isWin ? StateSprites[0] : StateSprites[1];
        StateImage.gameObject.SetActive(true);
        if (isWin)
        {
            characterState.Win();
        }
        else
        {
            characterState.Defeat();
        }
       
        if(isWin)
        {
            // The rain effect is parented to the character and placed 1.8 units above its origin.
            var s = Instantiate(Resources.Load<GameObject>("Particles/winrain"), characterState.transform);
            s.transform.localPosition = new Vector3(0, 1.8f, 0);
            // The true argument includes inactive children, so every part of the effect takes the
            // character's layer and is drawn wherever the character is.
            var layers = s.GetComponentsInChildren<Transform>(true);
            for (int i = 0; i < layers.Length; i++)
            {
                layers[i].gameObject.layer = characterState.gameObject.layer;
            }
        }
       
    }

    public void SetCharacter(string modelId)
    {
        // For example, a base path of "Characters" and modelId "A" loads the prefab at
        // "Characters/AResultUI".
        string path = $"{GameManager.Instance.levelManager.CharacterBasePath}/{modelId}ResultUI";
        characterState= Instantiate(Resources.Load<GameObject>(path)).GetComponent<AbCharacterResultState>();
        // With no parent, the local position is the world position, so the model sits far away
        // from the rest of the scene.
        characterState.transform.localPosition = new Vector3(10000, 10000, 10000);
    }

    public void SetData(TeamResultInfo teamInfo,string rate)
    {
        // Shows the name as "(company)team", matching the format of the search cards.
        TeamNameText.text = $"({teamInfo.teamcompany}){teamInfo.teamname}";
        RateText.text = rate;
        KillCountText.text = teamInfo.killcount.ToString();
        PropCountText.text = teamInfo.itemcount.ToString();
        GridCountText.text = teamInfo.occupycount.ToString();
        SetCharacter(teamInfo.style);
    }
    private void OnDestroy()
    {
        if(characterState!=null&& characterState.gameObject!=null)
        {
            Destroy(characterState.gameObject);
        }
    }
}
