/*
 * Each time the object is enabled, it shows mesh, grows it linearly from 1 to 2 times its size
 * over 0.3 seconds, then hides it.
 */
using DG.Tweening;
using UnityEngine;

public class PropBoomEffect : MonoBehaviour
{
    public GameObject mesh;

    private void OnEnable()
    {
        mesh.SetActive(true);
        mesh.transform.DOScale(Vector3.one * 2.0f, 0.3f).From(Vector3.one).SetEase(Ease.Linear)
        .OnComplete(() =>
        {
            mesh.SetActive(false);
        });
    }
}
