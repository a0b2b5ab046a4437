/*
 * Drives PageSliderManager over three pages with an event system, a 1080 by 1920 slider area and
 * one animated title per page. The constructor builds everything while the slider is inactive,
 * then activates it and runs one frame. Drag begins at startX; on each frame it runs the frame,
 * moves the pointer by step and calls OnDrag, and it ends with OnEndDrag. Pointer speed is
 * therefore step over deltaTime.
 */
using LuaInterface;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

public class PageSliderTests
{
    private readonly PageSliderManager slider;
    private readonly Transform[] pages = new Transform[3];
    private readonly Animator[] titles = new Animator[3];

    public PageSliderTests()
    {
        Screen.width = 1080;
        new GameObject("events").AddComponent<EventSystem>();
        var go = new GameObject("slider", typeof(RectTransform), typeof(Image));
        ((RectTransform)go.transform).sizeDelta = new Vector2(1080, 1920);
        go.SetActive(false);
        LuaState lua = Host.Lua("");
        for (int i = 0; i < 3; i++)
        {
            pages[i] = new GameObject("page" + i).transform;
            pages[i].SetParent(go.transform);
            var title = new GameObject("title" + i);
            var mark = new GameObject("mark");
            mark.transform.SetParent(title.transform);
            titles[i] = mark.AddComponent<Animator>();
            lua["t" + i] = title.transform;
        }
        slider = go.AddComponent<PageSliderManager>();
        Engine.SetField(slider, "pages", pages);
        // The explicit [0] key puts t0 at index 0 and t1, t2 at 1 and 2, matching the page
        // indices.
        lua.DoString("titles = { [0] = t0, t1, t2 }");
        slider.SetTitleSpacing(lua.GetTable("titles"));
        go.SetActive(true);
        Host.Frames(1);
    }

    private void Drag(float step, int frames, float deltaTime, float startX = 0)
    {
        var data = new PointerEventData(EventSystem.current) { position = new Vector2(startX, 0) };
        slider.OnBeginDrag(data);
        for (int i = 1; i <= frames; i++)
        {
            Engine.RunFrame(deltaTime);
            data.position = new Vector2(startX + step * i, 0);
            slider.OnDrag(data);
        }
        slider.OnEndDrag(data);
    }

    private void AssertPage(int index)
    {
        // Page index is shown when every page has moved left by 1080 times index; its title
        // animator is in open and the next one is in close.
        Assert.Equal(-1080f * index, pages[0].localPosition.x, 2);
        Assert.Equal(1080f * (2 - index), pages[2].localPosition.x, 2);
        Assert.True(titles[index].GetCurrentAnimatorStateInfo(0).IsName("open"));
        Assert.True(titles[(index + 1) % 3].GetCurrentAnimatorStateInfo(0).IsName("close"));
    }

    [Fact]
    public void DragPastTheThresholdTurnsThePageAndSnaps()
    {
        Assert.Equal(1080f, pages[1].localPosition.x);
        // Twenty steps of -27 move the pointer -540, half the 1080 page width, over two seconds.
        Drag(-27, 20, 0.1f);
        Host.Frames(60, 0.02f);
        AssertPage(1);
    }

    [Fact]
    public void TitlesFollowTheDrag()
    {
        var data = new PointerEventData(EventSystem.current) { position = new Vector2(0, 0) };
        slider.OnBeginDrag(data);
        Engine.RunFrame(0.1f);
        data.position = new Vector2(-540, 0);
        slider.OnDrag(data);
        Assert.Equal(-540f, pages[0].localPosition.x);
        // At half a page of drag each title's animation stands at 0.5, and speed 0 keeps the
        // animator from advancing it on its own.
        Assert.Equal(0.5f, titles[0].GetCurrentAnimatorStateInfo(0).normalizedTime, 3);
        Assert.Equal(0.5f, titles[1].GetCurrentAnimatorStateInfo(0).normalizedTime, 3);
        Assert.Equal(0f, titles[0].speed);
    }

    [Fact]
    public void ShortSlowDragSnapsBackAndQuickSwipeTurns()
    {
        // Ten steps of -10 over a second move only 100 and snap back; a single -60 step in 0.02 s,
        // 3000 per second, turns the page.
        Drag(-10, 10, 0.1f);
        Host.Frames(60, 0.02f);
        AssertPage(0);

        Drag(-60, 1, 0.02f);
        Host.Frames(60, 0.02f);
        AssertPage(1);

        Drag(60, 1, 0.02f);
        Host.Frames(60, 0.02f);
        AssertPage(0);
    }

    [Fact]
    public void DragOutsideTheAreaIsIgnored()
    {
        // The rect is 1080 wide around x 0, so a drag that starts at 2000 lies outside it and
        // moves nothing.
        Drag(-60, 10, 0.1f, 2000);
        Host.Frames(10);
        Assert.Equal(0f, pages[0].localPosition.x);

        slider.CheckPointerClick(new Vector2(2000, 0));
        slider.OnDrag(new PointerEventData(EventSystem.current) { position = new Vector2(-500, 0) });
        Assert.Equal(0f, pages[0].localPosition.x);

        // A click inside the rect at 100 becomes the drag start, so the pointer at -400 moves the
        // pages by -500.
        slider.CheckPointerClick(new Vector2(100, 0));
        Engine.RunFrame(0.1f);
        slider.OnDrag(new PointerEventData(EventSystem.current) { position = new Vector2(-400, 0) });
        Assert.Equal(-500f, pages[0].localPosition.x);
    }

    [Fact]
    public void JumpsAndPageCalls()
    {
        // JumpToPage animates: after one 0.1 s frame page 0 is between positions, and after four
        // more it has arrived.
        slider.JumpToPage(2);
        Host.Frames(1);
        float midway = pages[0].localPosition.x;
        Assert.True(midway < 0 && midway > -2160);
        Host.Frames(4);
        AssertPage(2);

        // GoToPage, NextPage, PreviousPage and OnPageClick place pages at once; NextPage on the
        // last page and GoToPage(5) leave the page as it is.
        slider.GoToPage(1);
        AssertPage(1);
        slider.NextPage();
        AssertPage(2);
        slider.NextPage();
        AssertPage(2);
        slider.PreviousPage();
        AssertPage(1);
        slider.OnPageClick(0);
        AssertPage(0);
        slider.GoToPage(5);
        AssertPage(0);
    }
}
