/*
 * Holds one indexed UI point as a serializable record: its RectTransform, its Button, and a start
 * position that the constructor also copies into the current position.
 */
using UnityEngine;
using UnityEngine.UI;
using LuaInterface;
using UnityEngine.EventSystems;

[System.Serializable]
public class TrajectoryPoint
{
    public int index;                 // 点索引
    public RectTransform pointTransform; // 点位置组件
    public Button pointButton;       // 点按钮
    public Vector2 initialPosition;  // 初始位置
    public Vector2 currentPosition;  // 当前位置

    public TrajectoryPoint(int idx, RectTransform transform, Button button, Vector2 initPos)
    {
        index = idx;
        pointTransform = transform;
        pointButton = button;
        initialPosition = initPos;
        currentPosition = initPos;
    }
}
