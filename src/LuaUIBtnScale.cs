/*
 * Animates a uniform local scale between floStart and floEnd over duration seconds, stepped by
 * Update once AddPlay arms it; PlayScale sets the endpoints and duration first. The sign of
 * distance picks the direction: positive runs time up from 0 toward floEnd, negative runs it down
 * from duration toward floStart, and its size scales the speed. At the end the scale snaps to that
 * endpoint, and the Lua callback is called once and disposed.
 */
using UnityEngine;
using LuaInterface;

public class LuaUIBtnScale : MonoBehaviour
{
    public float floStart = 1;

    public float floEnd = 1;

    public float duration = 1f;

    public int distance = 1;

    private bool booPlay;

    public float floTime = 0;
    private LuaFunction finishCallback;
    private bool isScalingDown;
    // Update is called once per frame
    void Update()
    {
        if (booPlay)
        {
            floTime += Time.deltaTime * distance;
            // Example: with duration 0.5 and distance 1, after 0.25 s floTime is 0.25, so progress
            // is 0.5 and the scale sits halfway between the endpoints.
            float progress = Mathf.Clamp01(floTime / duration);
            float scaleValue;

            if (isScalingDown)
            {
                scaleValue = Mathf.Lerp(floStart, floEnd, progress);
            }
            else
            {
                scaleValue = Mathf.Lerp(floStart, floEnd, progress);
            }

            transform.localScale = Vector3.one * scaleValue;

            // With distance 0, floTime never changes and neither test holds, so the animation
            // keeps playing.
            if ((distance > 0 && floTime >= duration) || (distance < 0 && floTime <= 0))
            {
                transform.localScale = Vector3.one * (distance > 0 ? floEnd : floStart);
                booPlay = false;
                floTime = distance > 0 ? duration : 0;
                if (finishCallback != null)
                {
                    finishCallback.Call();
                    finishCallback.Dispose();
                    finishCallback = null;
                }

            }
        }
    }

    public void AddPlay(LuaFunction funcFinish)
    {
        finishCallback = funcFinish;
        // 判断动画方向（缩小或放大）
        isScalingDown = (floStart > floEnd);
        
        // 根据方向设置初始时间
        if (distance > 0)
        {
            floTime = 0;
        }
        else
        {
            floTime = duration;
        }

        // 设置初始尺寸
        transform.localScale = Vector3.one * (distance > 0 ? floStart : floEnd);
        booPlay = true;
    }

    public void PlayScale(float start, float end, float animDuration, LuaFunction callback)
    {
        floStart = start;
        floEnd = end;
        duration = animDuration;
        AddPlay(callback);
    }

    void OnDestroy()
    {
        if (finishCallback != null)
        {
            finishCallback.Dispose();
            finishCallback = null;
        }
    }

}
