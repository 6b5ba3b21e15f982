using UnityEngine;

public class Quit : MonoBehaviour {

    void Start () {
	
	}
	
	// Update is called once per frame
	public void Update () {
        // Escape quits a built player; in the editor Application.Quit does nothing.
        if(Input.GetKeyDown(KeyCode.Escape))
        {
            Application.Quit();
        }
	}
}
