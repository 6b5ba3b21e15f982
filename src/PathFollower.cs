/*
 * Moves this object along pathPoints as a Catmull-Rom curve using DOTween, starting from the first
 * point. It faces target's position as it was when Play was called. Roll is reset to zero on every
 * update, and Finish fires when the tween completes.
 */
using System;
using DG.Tweening;
using UnityEngine;

public class PathFollower : MonoBehaviour
{
    public float duration = 5f;
    public Transform target;
    public Vector3[] pathPoints;
    public Action Finish;


    void Start()
    {
        if (pathPoints != null && pathPoints.Length > 0)
        {
            transform.position = pathPoints[0];
        }


        this.Play();
    }

    public void Play()
    {
        transform.DOPath(this.pathPoints, duration, PathType.CatmullRom, PathMode.Full3D).
        SetLookAt(target.position).OnUpdate(() =>
        {
            Vector3 euler = transform.rotation.eulerAngles;
            transform.rotation = Quaternion.Euler(euler.x, euler.y, 0);
        }).OnComplete(() =>
        {
            Finish?.Invoke();
        });
    }
}
