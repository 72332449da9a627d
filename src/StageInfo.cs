/*
 * A serializable per-stage record of opened state, score and star count.
 */
using UnityEngine;
using CodeStage.AntiCheat.ObscuredTypes;

[System.Serializable]
public class StageInfo
{
    public bool isOpened;
    public int score;
    public int star;
}
