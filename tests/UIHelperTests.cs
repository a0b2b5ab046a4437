/*
 * Exercises LuaUIHelper and LuaUIBtnScale from C#, with Lua functions as callbacks and frames run
 * by Host, and also checks the ID reset of LuaProfiler. The helper sits on a canvas object with a
 * RectTransform, and toasts are copies of an inactive prefab placed under that canvas. Lua numbers
 * come back as doubles, so counts are compared as 1.0 and up.
 */
using LuaInterface;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class UIHelperTests
{
    private static LuaUIHelper Helper()
    {
        return new GameObject("canvas", typeof(RectTransform)).AddComponent<LuaUIHelper>();
    }

    [Fact]
    public void ToastsShowStackFadeAndReportTheEnd()
    {
        LuaUIHelper helper = Helper();
        var prefab = new GameObject("msg", typeof(RectTransform), typeof(Image));
        ((RectTransform)prefab.transform).sizeDelta = new Vector2(300, 60);
        new GameObject("text", typeof(RectTransform), typeof(Text)).transform.SetParent(prefab.transform);
        prefab.transform.SetParent(helper.transform);
        prefab.SetActive(false);
        LuaState lua = Host.Lua("ended = 0 function onMsgEnd() ended = ended + 1 end");

        helper.ShowInfo("too early");
        // Before SetMsgPrefab, ShowInfo adds nothing, so the canvas holds only the prefab.
        Assert.Equal(1, helper.transform.childCount);
        helper.SetMsgPrefab(prefab, lua.GetFunction("onMsgEnd"));
        helper.ShowInfo("first");
        helper.ShowInfo("second");
        Host.Frames(10);

        // Child 0 is the prefab itself, so the two toasts are children 1 and 2.
        Transform first = helper.transform.GetChild(1), second = helper.transform.GetChild(2);
        Assert.Equal("first", first.GetChild(0).GetComponent<Text>().text);
        // The toasts stack downward, 72 apart with the 60-high prefab, and after one second they
        // are still fully shown.
        Assert.Equal(-28f, ((RectTransform)first).anchoredPosition.y, 3);
        Assert.Equal(-100f, ((RectTransform)second).anchoredPosition.y, 3);
        Assert.Equal(1f, first.GetComponent<CanvasGroup>().alpha);
        Assert.Equal(0.0, lua["ended"]);

        Host.Frames(30);
        Assert.False(first.gameObject.activeSelf);
        Assert.False(second.gameObject.activeSelf);
        // After four seconds both toasts are hidden, and the end callback has run once, not once
        // per toast.
        Assert.Equal(1.0, lua["ended"]);

        helper.ShowInfo("again");
        // The third toast reuses a hidden copy, so no new child is added.
        Assert.Equal(3, helper.transform.childCount);
    }

    [Fact]
    public void DelayActionWaitsForGameTime()
    {
        LuaState lua = Host.Lua("calls = 0 function later() calls = calls + 1 end");
        Helper().DelayAction(1f, lua.GetFunction("later"));
        // Three 0.25 s frames make 0.75 s, short of the 1 s delay; two more pass it, and the
        // function is called once.
        Host.Frames(3, 0.25f);
        Assert.Equal(0.0, lua["calls"]);
        Host.Frames(2, 0.25f);
        Assert.Equal(1.0, lua["calls"]);
    }

    [Fact]
    public void ButtonClicksCallLua()
    {
        LuaUIHelper helper = Helper();
        var button = new GameObject("button").AddComponent<Button>();
        LuaState lua = Host.Lua("calls = 0 function plain() calls = calls + 1 end function withGo(go) clicked = go end function withIndex(i) index = i end");
        helper.AddButtonClick(button, lua.GetFunction("plain"));
        helper.AddButtonClickWithGameObject(button, lua.GetFunction("withGo"));
        helper.AddButtonClick(button, lua.GetFunction("withIndex"), 7);
        // A null button or a null function is skipped without throwing, so only the three real
        // listeners run.
        helper.AddButtonClick(null, lua.GetFunction("plain"));
        helper.AddButtonClick(button, null);

        button.onClick.Invoke();

        Assert.Equal(1.0, lua["calls"]);
        Assert.Same(button.gameObject, lua["clicked"]);
        Assert.Equal(7.0, lua["index"]);
    }

    [Fact]
    public void AnimatorQueriesTextsAndSiblingOrder()
    {
        LuaUIHelper helper = Helper();
        var animator = new GameObject("title").AddComponent<Animator>();
        animator.clipLength = 2f;
        animator.Play("open", 0, 0);
        Host.Frames(3, 1f);
        // With a 2 s clip played for 3 s the normalized time is 1.5; passing false keeps only the
        // fraction, 0.5.
        Assert.Equal(1.5f, helper.GetAnimatorAormalizedTime(animator, true), 3);
        Assert.Equal(0.5f, helper.GetAnimatorAormalizedTime(animator, false), 3);
        Assert.Equal(2f, helper.GetAnimtorTotalTime(animator));
        Assert.True(helper.GetAnimatorIsName(animator, "open"));
        Assert.False(helper.GetAnimatorIsName(animator, "close"));

        var root = new GameObject("root");
        Text shown = Child(root, "shown"), skipped = Child(root, "skipped"), hidden = Child(root, "hidden");
        skipped.gameObject.tag = "untext";
        hidden.gameObject.SetActive(false);
        // GetAllText keeps inactive texts but leaves out ones tagged untext.
        Assert.Equal(new[] { shown, hidden }, helper.GetAllText(root));

        helper.SetGameObjectLastSibling(shown.gameObject);
        Assert.Equal(2, shown.transform.GetSiblingIndex());
    }

    private static Text Child(GameObject root, string name)
    {
        var go = new GameObject(name, typeof(Text));
        go.transform.SetParent(root.transform);
        return go.GetComponent<Text>();
    }

    [Fact]
    public void ButtonScalePlaysForwardBackAndReleasesOnDestroy()
    {
        LuaState lua = Host.Lua("done = 0 function finish() done = done + 1 end");
        var scale = new GameObject("button").AddComponent<LuaUIBtnScale>();
        scale.PlayScale(1f, 2f, 1f, lua.GetFunction("finish"));
        Host.Frames(2, 0.25f);
        // Scaling from 1 to 2 over 1 s stands at 1.5 after 0.5 s and ends at 2 with one finish
        // call.
        Assert.Equal(1.5f, scale.transform.localScale.x, 3);
        Host.Frames(4, 0.25f);
        Assert.Equal(2f, scale.transform.localScale.x);
        Assert.Equal(1.0, lua["done"]);

        // A negative distance plays backward: the scale starts at 2 and returns to 1.
        scale.distance = -1;
        scale.PlayScale(1f, 2f, 1f, lua.GetFunction("finish"));
        Assert.Equal(2f, scale.transform.localScale.x);
        Host.Frames(4, 0.25f);
        Assert.Equal(1f, scale.transform.localScale.x);
        Assert.Equal(2.0, lua["done"]);

        LuaFunction pending = lua.GetFunction("finish");
        scale.PlayScale(1f, 2f, 1f, pending);
        // Destroying the object mid-play drops the callback without calling it and leaves the
        // LuaFunction unusable, so calling it throws.
        Object.Destroy(scale.gameObject);
        Host.Frames(5, 0.25f);
        Assert.Equal(2.0, lua["done"]);
        Assert.Throws<LuaException>(() => pending.Call());
    }

    [Fact]
    public void ProfilerIdsRestartAfterClear()
    {
        LuaProfiler.Clear();
        Assert.Equal(0, LuaProfiler.GetID("a"));
        Assert.Equal(1, LuaProfiler.GetID("b"));
        LuaProfiler.BeginSample(1);
        // Clear resets IDs to 0 even while a sample is open.
        LuaProfiler.Clear();
        Assert.Equal(0, LuaProfiler.GetID("c"));
    }
}
