/*
 * Switches on every child MeshRenderer found in Awake, inactive objects included, once its timer
 * passes TotalTime.
 */
using DG.Tweening;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Meshes are only re-enabled once timeCount, advanced every frame, reaches TotalTime.
/// </summary>
public class Flash : MonoBehaviour
{
    public float TotalTime;
    public float frame;

    List<MeshRenderer> meshs = new();

    float timeCount = 0;

    private void Awake()
    {
        meshs = GetComponentsInChildren<MeshRenderer>(true).ToList();
    }

    private void Update()
    {
        // The timer is never reset, so once past TotalTime the renderers are re-enabled every
        // frame.
        timeCount += Time.deltaTime;
        if(timeCount < TotalTime)
        {
            return;
        }

        for (int i = 0; i < meshs.Count; i++)
        {
            meshs[i].enabled = true;
        }

    }

}
