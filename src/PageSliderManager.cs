/*
 * Runs a horizontal page carousel for Unity UI, with the pages laid out in a row pageSpacing
 * apart. Every move positions page 0 and re-places each other page at page 0's x plus i times the
 * spacing. A drag begins in OnBeginDrag or CheckPointerClick, HandleDragging moves the pages and
 * scrubs the pages' "open" animator states, and OnDragEnd picks a target by distance, speed or
 * nearest position before handing off to GoToPage or the Snapping state. Update drives the snap
 * glide, the timed eased jump started by JumpToPage, and the recomputation of currentPageIndex
 * from page 0's position. The animators and recordPage chosen in OnDragStart are read by the
 * drag-end animation methods, so a gesture must start there.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// The EventSystem calls the three drag handlers when a drag gesture targets this object.
/// </summary>
public class PageSliderManager : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler
{
    [Header("页面设置")]
    [SerializeField] private Transform[] pageTitle; // 翻页标题
    /// <summary>
    /// Indexed like pages; OnDragStart reads entries at currentPageIndex ± 1, so it needs at least
    /// as many entries as there are pages.
    /// </summary>
    [SerializeField] private Animator[] pageAnimator; // 翻页动画
    [SerializeField] private Transform[] pages; // 所有页面Transform
    /// <summary>
    /// Page i is centred when page 0 sits at x = -i * pageSpacing.
    /// </summary>
    [SerializeField] private int currentPageIndex = 0; // 当前页索引

    [Header("UI设置")]
    [SerializeField] private Graphic dragArea; // 拖动区域（Image/Text）

    [Header("滑动设置")]
    [SerializeField] private float snapSpeed = 15f; // 对齐速度
    /// <summary>
    /// Fraction of pageSpacing; with a spacing of 1080, a drag longer than 324 units switches page.
    /// </summary>
    [SerializeField] private float snapThreshold = 0.3f; // 自动对齐阈值（页面宽度的30%）
    /// <summary>
    /// When true, OnBeginDrag starts a drag only if this exact GameObject is among the raycast
    /// hits.
    /// </summary>
    [SerializeField] private bool requireExactClick = true; // 是否需要精确点击画布

    /// <summary>
    /// Local-x distance between neighbouring pages, set once in Start by CalculatePageSpacing.
    /// </summary>
    private float pageSpacing; // 页面间距
    private bool isDragging = false;
    /// <summary>
    /// Gates OnDrag and OnEndDrag; set by OnDragStart or CheckPointerClick and cleared when a drag
    /// ends.
    /// </summary>
    private bool dragValid = false; // 手动管理的拖动有效性
    private Vector3 dragStartPosition;
    /// <summary>
    /// Page 0's local position at drag start; each drag event adds the total offset to this value
    /// instead of stepping from the last frame.
    /// </summary>
    private Vector2 pageDownPosition;
    private float totalDragDistance = 0f; // 拖动总距离

    /// <summary>
    /// Animators of the page under the drag and its neighbours, captured at drag start; the
    /// neighbour fields are null at the first or last page.
    /// </summary>
    private Animator animDown = null;
    private Animator animLast = null;
    private Animator animNext = null;

    /// <summary>
    /// Page index at drag start; it stays fixed while GoToPage may change currentPageIndex during
    /// the drag end.
    /// </summary>
    private int recordPage = -1;
    /// <summary>
    /// Cleared at drag start; CheckAnimationsComplete sets it again and then forces the final
    /// open/close states.
    /// </summary>
    private bool isAnimationsComplete = true;

    private enum EnumDistance
    {
        None,
        Left,
        Right
    }
    /// <summary>
    /// Direction of the last non-zero drag step; selects the branch in HandleNormalAnimation and is
    /// reset to None at the end of OnDragEnd.
    /// </summary>
    private EnumDistance disAnimMove = EnumDistance.None;

    private enum SlideState
    {
        Idle,
        Dragging,
        Snapping,
        Momentum
    }
    private SlideState currentState = SlideState.Idle;

    #region 生命周期方法
    void Start()
    {
        // Must run before any drag or jump, because every position calculation divides by or
        // multiplies by pageSpacing.
        CalculatePageSpacing();

        // Falls back to a Graphic on this object; enabling raycastTarget lets pointer raycasts hit
        // it.
        if (dragArea == null)
        {
            dragArea = GetComponent<Graphic>();
        }

        if (dragArea != null)
        {
            dragArea.raycastTarget = true;
        }
    }

    /// <summary>
    /// 标题动画间距设置
    /// </summary>
    public void SetTitleSpacing(LuaInterface.LuaTable table)
    {
        // Sized table.Length + 1 and filled from indices 0 through table.Length; each entry read
        // must be a Transform with at least one child whose Animator replaces pageAnimator.
        Transform[] pageArr = new Transform[table.Length + 1];
        pageAnimator = new Animator[table.Length + 1];
        for (int i = 0; i < pageArr.Length; i++)
        {
            pageArr[i] = table.RawGetIndex<Transform>(i);
            pageAnimator[i] = pageArr[i].GetChild(0).GetComponent<Animator>();
        }
        pageTitle = pageArr;
    }

    /// <summary>
    /// 计算页面间隔
    /// </summary>
    private void CalculatePageSpacing()
    {
        // With fewer than two pages there is nothing to measure, so the spacing falls back to the
        // screen width.
        if (pages == null || pages.Length < 2)
        {
            pageSpacing = Screen.width;
            return;
        }
        Vector3 first = pages[0].localPosition;
        Vector3 second = pages[1].localPosition;
        // Measured from the first two pages; pages at x 0 and 1080 give 1080.
        pageSpacing = Mathf.Abs(second.x - first.x);
        // Pages stacked on the same x (under 1 unit apart) are laid out again one screen width
        // apart.
        if (pageSpacing < 1f)
        {
            pageSpacing = Screen.width;
            RearrangePages();
        }
    }
    private void RearrangePages()
    {
        for (int i = 0; i < pages.Length; i++)
        {
            if (pages[i] == null) continue;
            // With a screen width of 1920, page 2 goes to x 3840; y and z are reset to 0.
            float xPos = i * pageSpacing;
            pages[i].localPosition = new Vector3(xPos, 0, 0);
        }
    }

    #region 静态与动态切换逻辑
    /// <summary>
    /// Length in seconds of the eased transition run by HandleDirectJump.
    /// </summary>
    private float jumpDuration = 0.3f; // 直接跳转动画时长
    private enum JumpMode
    {
        Direct,      // 直接跳转（无动画）
        Animated     // 动画过渡
    }

    /// <summary>
    /// Switched to Direct by JumpToPage; while a jump is pending, Update does nothing else, so
    /// snapping and index tracking pause.
    /// </summary>
    private JumpMode currentJumpMode = JumpMode.Animated;
    /// <summary>
    /// -1 means no jump is pending.
    /// </summary>
    private int jumpTargetIndex = -1;
    private float jumpProgress = 0f;
    private float jumpStartX = 0f;
    private float jumpTargetX = 0f;

    void Update()
    {
        // 根据当前模式更新页面位置
        if (currentJumpMode == JumpMode.Direct && jumpTargetIndex >= 0)
        {
            HandleDirectJump();
            return;
        }

        if (currentState == SlideState.Snapping)
        {
            SmoothToTarget();
        }

        // 只有在不拖动也不对齐时才更新页面索引
        if (currentState != SlideState.Dragging &&
            currentState != SlideState.Snapping)
        {
            // The index follows the position only when neither dragging nor snapping, so the snap
            // target that SmoothToTarget reads from currentPageIndex is not overwritten mid-glide.
            UpdateCurrentPageIndex();
        }
        // Returns at once unless a drag has cleared isAnimationsComplete.
        CheckAnimationsComplete();
    }

    // 直接跳转处理
    private void HandleDirectJump()
    {
        // Completion is handled on the frame after progress reaches 1, which pins page 0 exactly
        // to jumpTargetX and restores the Animated and Idle states.
        if (jumpProgress >= 1f)
        {
            // 跳转完成
            currentJumpMode = JumpMode.Animated;
            jumpTargetIndex = -1;
            currentState = SlideState.Idle;

            // 确保最终位置准确
            Vector3 finalPos = pages[0].localPosition;
            finalPos.x = jumpTargetX;
            pages[0].localPosition = finalPos;

            // 重新排列页面
            for (int i = 1; i < pages.Length; i++)
            {
                if (pages[i] == null) continue;
                Vector3 pagePos = finalPos + new Vector3(i * pageSpacing, 0, 0);
                pages[i].localPosition = pagePos;
            }

            // 确保动画状态正确
            EnsureFinalAnimationStates();
            return;
        }
        // 更新跳转进度
        jumpProgress += (Time.deltaTime / jumpDuration);
        jumpProgress = Mathf.Clamp01(jumpProgress);
        // 应用缓动函数
        float easedProgress = EaseOutCubic(jumpProgress);
        // 计算当前位置
        float currentX = Mathf.Lerp(jumpStartX, jumpTargetX, easedProgress);
        // 更新页面位置
        Vector3 currentPos = pages[0].localPosition;
        currentPos.x = currentX;
        pages[0].localPosition = currentPos;
        // 重新排列其他页面
        for (int i = 1; i < pages.Length; i++)
        {
            if (pages[i] == null) continue;
            Vector3 pagePos = currentPos + new Vector3(i * pageSpacing, 0, 0);
            pages[i].localPosition = pagePos;
        }
    }

    // 缓动函数
    private float EaseOutCubic(float t)
    {
        // Computes (t - 1)^3 + 1: t = 0 gives 0, t = 0.5 gives 0.875, and t = 1 gives 1, so motion
        // starts fast and slows into the target.
        t--;
        return t * t * t + 1; 
    }
    #endregion
    #endregion

    #region 触摸
    public void OnBeginDrag(PointerEventData eventData)
    {
        if (requireExactClick)
        {
            // 只有在点击到当前对象时才启动拖动
            if (IsPointerOverGameObject(eventData))
            {
                OnDragStart(eventData.position);
            }
        }
        else
        {
            // 在任何地方点击都启动拖动
            OnDragStart(eventData.position);
        }
    }

    public void OnDrag(PointerEventData eventData)
    {
        // Drags that began outside the accepted area are ignored.
        if (!dragValid) return;
        HandleDragging(eventData.position);
    }

    public void OnEndDrag(PointerEventData eventData)
    {
        if (!dragValid) return;
        OnDragEnd();
        dragValid = false;
    }
    #endregion

    #region 手动检测
    /// <summary>
    /// 检测指针是否在当前物体上
    /// </summary>
    private bool IsPointerOverGameObject(PointerEventData eventData)
    {
        // 使用射线检测确保只在点击到当前物体时才处理
        var results = new List<RaycastResult>();
        // Every hit in the list is checked, not only the topmost, so a match lower in the list
        // still counts.
        EventSystem.current.RaycastAll(eventData, results);
        foreach (var result in results)
        {
            if (result.gameObject == gameObject)
            {
                return true; // 点击到了当前物体
            }
        }
        return false; // 没有点击到当前物体
    }

    // 手动检测方法：由外部UI系统调用
    /// <summary>
    /// 检查屏幕位置是否有效
    /// </summary>
    public void CheckPointerClick(Vector2 screenPosition)
    {
        // Starts a drag from an external caller when the screen point lies inside dragArea's rect;
        // otherwise it invalidates any drag.
        if (IsPointInRectTransform(screenPosition))
        {
            OnDragStart(screenPosition);
            dragValid = true;
        }
        else
        {
            dragValid = false;
        }
    }

    /// <summary>
    /// 检测点是否在RectTransform范围内
    /// </summary>
    private bool IsPointInRectTransform(Vector2 screenPosition)
    {
        if (dragArea == null) return false;

        RectTransform rectTransform = dragArea.rectTransform;
        Vector2 localPoint;

        // 将屏幕坐标转换为RectTransform的局部坐标
        RectTransformUtility.ScreenPointToLocalPointInRectangle(
            rectTransform,
            screenPosition,
            null, // 对于Overlay模式的Canvas，传入null
            out localPoint
        );

        // 检查是否在矩形范围内
        return rectTransform.rect.Contains(localPoint);
    }

    /// <summary>
    /// 开始点击 - 可以由按钮事件调用
    /// </summary>
    public void OnPageClick(int pageIndex)
    {
        // Clicks during a drag or snap are ignored; GoToPage without directJump places the pages
        // in the same frame.
        if (currentState == SlideState.Idle)
        {
            GoToPage(pageIndex);
        }
    }
    #endregion

    #region 拖动方法
    /// <summary>
    /// Resets the drag bookkeeping and picks the current page's and neighbours' animators; at index
    /// 0 it reads pageAnimator[1], so at least two animators are needed.
    /// </summary>
    void OnDragStart(Vector2 dragPosition)
    {
        dragValid = true;
        isDragging = true;
        currentState = SlideState.Dragging;
        dragStartPosition = dragPosition;
        lastDragPosition = dragPosition; // 初始化最后位置
        if (pages[0] != null)
        {
            pageDownPosition = pages[0].localPosition;
        }
        totalDragDistance = 0f; // 重置拖动距离
        dragSpeed = 0f;         // 重置速度
        dragDirection = 0f;     // 重置方向

        if (currentPageIndex == 0)
        {
            animLast = null;
            animNext = pageAnimator[currentPageIndex + 1];
        }
        else if (currentPageIndex == pages.Length - 1)
        {
            animLast = pageAnimator[currentPageIndex - 1];
            animNext = null;
        }
        else
        {
            animLast = pageAnimator[currentPageIndex - 1];
            animNext = pageAnimator[currentPageIndex + 1];
        }
        
        animDown = pageAnimator[currentPageIndex];
        recordPage = currentPageIndex;

        isAnimationsComplete = false;
    }

    void HandleDragging(Vector2 currentDragPosition)
    {
        if (currentState != SlideState.Dragging)
            return;

        // The offset is measured from the drag start, so the pages track the pointer's total
        // displacement; y is zeroed to keep the motion horizontal.
        Vector3 dragOffset = currentDragPosition - (Vector2)dragStartPosition;
        dragOffset.y = 0;
        
        // 计算拖动速度和方向
        float currentDirectionX = currentDragPosition.x - lastDragPosition.x;
        // Speed comes from the last event only; 20 units in a 0.016 s frame give 1250 per second,
        // above OnDragEnd's 500 quick-swipe limit.
        dragSpeed = Mathf.Abs(currentDirectionX) / Time.deltaTime;
        dragDirection = Mathf.Sign(currentDirectionX);
        lastDragPosition = currentDragPosition;

        // 只移动页面自身
        if (pages[0] != null)
        {
            Vector3 page0Pos = (Vector3)pageDownPosition + dragOffset;
            pages[0].localPosition = page0Pos;
        }

        // 其他页面同步移动
        for (int i = 1; i < pages.Length; i++)
        {
            if (pages[i] == null) continue;
            Vector3 pageOffset = new Vector3(i * pageSpacing, 0, 0);
            Vector3 targetPos = pages[0].localPosition + pageOffset;
            pages[i].localPosition = targetPos;
        }

        // Keeps the unclamped x offset, which OnDragEnd compares with snapThreshold.
        totalDragDistance = dragOffset.x;

        // 设置边界限制
        float minPosition = -(pages.Length - 1) * pageSpacing;
        float maxPosition = 0f;

        Vector3 clampedPos = pages[0].localPosition;
        clampedPos.x = Mathf.Clamp(clampedPos.x, minPosition, maxPosition);

        // 应用限制后更新位置
        if (pages[0] != null)
        {
            pages[0].localPosition = clampedPos;

            // 重新排列所有页面
            for (int i = 1; i < pages.Length; i++)
            {
                if (pages[i] == null) continue;
                Vector3 pageOffset = new Vector3(i * pageSpacing, 0, 0);
                pages[i].localPosition = clampedPos + pageOffset;
            }
        }

        // A zero step leaves the previous direction in place.
        if (currentDirectionX > 0) // 向右
            disAnimMove = EnumDistance.Right;
        else if (currentDirectionX < 0)
            disAnimMove = EnumDistance.Left;

        if (animDown != null)
        {
            // Dragging half a page (540 of 1080) scrubs the current page's "open" to normalized
            // time 0.5, and the frame is frozen there.
            animTimeDown = dragOffset.x / pageSpacing;
            StopAtTime(animDown, "open", 1 - Mathf.Abs(animTimeDown));
        }
        // A rightward offset reveals the previous page and scrubs it open by the dragged fraction;
        // animTimeNext gets the same positive value, so later "< 0" checks treat the next page as
        // untouched. The else branch mirrors this.
        if (dragOffset.x >= 0)
        {
            if (animLast != null)
            {
                animTimeLast = dragOffset.x / pageSpacing;
                StopAtTime(animLast, "open", Mathf.Abs(animTimeLast));
            }
            animTimeNext = dragOffset.x / pageSpacing;
        }
        else
        {
            if (animNext != null)
            {
                animTimeNext = dragOffset.x / pageSpacing;
                StopAtTime(animNext, "open", Mathf.Abs(animTimeNext));
            }
            animTimeLast = dragOffset.x / pageSpacing;
        }
    }

    private float animTimeDown = 0;
    private float animTimeLast = 0;
    private float animTimeNext = 0;

    /// <summary>
    /// Plays the state on layer 0 at the given normalized time and sets speed to 0 so it holds that
    /// frame, which lets the drag scrub the animation.
    /// </summary>
    private void StopAtTime(Animator anim, string stateName, float targetTime)
    {
        anim.Play(stateName, 0, targetTime);
        anim.speed = 0;
    }

    // 快速滑动参数
    private Vector3 lastDragPosition; // 最后一次拖动位置
    private float dragSpeed;          // 当前拖动速度
    private float dragDirection;      // 拖动方向 (1=右滑, -1=左滑)

    /// <summary>
    /// Decides the target page, restarts the scrubbed animations, then either moves the index
    /// through GoToPage or snaps back.
    /// </summary>
    void OnDragEnd()
    {
        if (!dragValid) return;
        isDragging = false;

        float currentX = pages[0] != null ? pages[0].localPosition.x : 0;
        // Drag distance as a fraction of a page; -400 units at a spacing of 1080 gives about 0.37,
        // over 0.3, so the next page is chosen.
        float absDragDistance = Mathf.Abs(totalDragDistance) / pageSpacing;
        int targetPageIndex = currentPageIndex;
        bool isQuickSwipe = dragSpeed > 500f;

        // 页面判断逻辑
        // 1. 如果滑动距离超过阈值，切换到下一页/上一页
        if (absDragDistance > snapThreshold)
        {
            // A leftward (negative) drag moves to the next page, clamped at the last one.
            if (totalDragDistance < 0)
            {
                targetPageIndex = Mathf.Min(currentPageIndex + 1, pages.Length - 1);
            }
            else
            {
                targetPageIndex = Mathf.Max(currentPageIndex - 1, 0);
            }
        }
        // 2. 距离不满足但速度足够大，按滑动方向切换
        else if (isQuickSwipe)
        {
            // A dragDirection of 0 (no x movement in the last event) keeps the current page.
            if (dragDirection < 0) // 左滑
            {
                targetPageIndex = Mathf.Min(currentPageIndex + 1, pages.Length - 1);
            }
            else if (dragDirection > 0) // 右滑
            {
                targetPageIndex = Mathf.Max(currentPageIndex - 1, 0);
            }
        }
        // 3. 既没有足够距离也没有足够速度，对齐到当前页面
        else
        {
            // 计算当前应该显示的页面（基于当前位置）
            targetPageIndex = Mathf.RoundToInt(-currentX / pageSpacing);
            targetPageIndex = Mathf.Clamp(targetPageIndex, 0, pages.Length - 1);
        }

        // 确保有有效的引用
        bool isSwitchingPage = targetPageIndex != currentPageIndex;
        // 如果是快速滑动，使用特殊动画逻辑
        if (isQuickSwipe)
            HandleQuickSwipeAnimation(targetPageIndex, isSwitchingPage);
        else
            HandleNormalAnimation(targetPageIndex, isSwitchingPage);

        // The state is still Dragging here, so GoToPage only updates currentPageIndex and switches
        // to Snapping; SmoothToTarget then glides to the page.
        if (targetPageIndex != currentPageIndex)
        {
            GoToPage(targetPageIndex);
        }
        else
        {
            currentState = SlideState.Snapping; // 回弹到当前页
        }

        disAnimMove = EnumDistance.None;
        // 拖动结束，重置标记
        dragValid = false;
    }

    /// <summary>
    /// 常规滑动动画
    /// </summary>
    void HandleNormalAnimation(int targetIndex, bool isSwitchingPage)
    {
        if (disAnimMove == EnumDistance.Left)
        {
            if (animDown != null)
            {
                // When switching after a 70% drag, the current page closes from 0.7; otherwise it
                // reopens from 0.3.
                if (isSwitchingPage)
                    animDown.Play("close", -1, Mathf.Abs(animTimeDown));
                else
                    animDown.Play("open", -1, 1 - Mathf.Abs(animTimeDown));

                animDown.speed = 1;
            }
            if (animLast != null)
            {
                // A positive animTimeLast means the previous page was scrubbed open; it keeps
                // opening if it is the target, or closes from the mirrored point. Otherwise it
                // jumps to the end of "close".
                if (animTimeLast > 0)
                {
                    if (isSwitchingPage && targetIndex == recordPage - 1)
                        animLast.Play("open", -1, Mathf.Abs(animTimeLast));
                    else
                        animLast.Play("close", -1, 1 - Mathf.Abs(animTimeLast));
                }
                else
                {
                    animLast.Play("close", -1, 1);
                }
                animLast.speed = 1;
            }
            if (animNext != null)
            {
                if (animTimeNext < 0)
                {
                    if (isSwitchingPage && targetIndex == recordPage + 1)
                        animNext.Play("open", -1, Mathf.Abs(animTimeNext));
                    else
                        animNext.Play("close", -1, 1 - Mathf.Abs(animTimeNext));
                }
                else
                {
                    animNext.Play("close", -1, 1);
                }
                animNext.speed = 1;
            }
        }
        else if (disAnimMove == EnumDistance.Right)
        {
            if (animDown != null)
            {
                if (isSwitchingPage)
                    animDown.Play("close", -1, Mathf.Abs(animTimeDown));
                else
                    animDown.Play("open", -1, 1 - Mathf.Abs(animTimeDown));
                animDown.speed = 1;
            }
            if (animLast != null)
            {
                if (animTimeLast > 0)
                {
                    if (isSwitchingPage && targetIndex == recordPage - 1)
                        animLast.Play("open", -1, Mathf.Abs(animTimeLast));
                    else
                        animLast.Play("close", -1, 1 - Mathf.Abs(animTimeLast));
                }
                else
                {
                    animLast.Play("close", -1, 1);
                }
                animLast.speed = 1;
            }

            if (animNext != null)
            {
                if (animTimeNext < 0)
                {
                    if (isSwitchingPage && targetIndex == recordPage + 1)
                        animNext.Play("open", -1, Mathf.Abs(animTimeNext));
                    else
                        animNext.Play("close", -1, 1 - Mathf.Abs(animTimeNext));
                }
                animNext.speed = 1;
            }
        }
        else
        {
            // 当前页：播放关闭动画
            if (animDown != null)
            {
                if (isSwitchingPage)
                    animDown.Play("close", -1, Mathf.Abs(animTimeDown));
                else
                    animDown.Play("open", -1, 1 - Mathf.Abs(animTimeDown));
                animDown.speed = 1;
            }

            // 目标页：如果是切换页面，播放打开动画
            if (isSwitchingPage && pageAnimator[targetIndex] != null)
            {
                // 根据当前进度继续动画
                float progress = 0;
                if (targetIndex < recordPage && animLast != null)
                    progress = Mathf.Abs(animTimeLast);
                else if (targetIndex > recordPage && animNext != null)
                    progress = Mathf.Abs(animTimeNext);

                progress = Mathf.Clamp01(progress);
                pageAnimator[targetIndex].Play("open", -1, progress);
                pageAnimator[targetIndex].speed = 1;
            }

            // 停止其他所有动画
            for (int i = 0; i < pageAnimator.Length; i++)
            {
                if (pageAnimator[i] == null) continue;

                // 排除当前页和目标页（如果正在进行切换）
                if (i != recordPage && i != targetIndex)
                {
                    pageAnimator[i].Play("close", -1, 1);
                    pageAnimator[i].speed = 0;
                }
            }
        }
    }

    /// <summary>
    /// 快速滑动动画
    /// </summary>
    void HandleQuickSwipeAnimation(int targetIndex, bool isSwitchingPage)
    {
        if (isSwitchingPage)
        {
            // 当前页：从当前进度继续关闭动画
            if (animDown != null)
            {
                // 根据拖动方向确定继续动画的方向
                float currentProgress = Mathf.Abs(animTimeDown);
                currentProgress = Mathf.Clamp01(currentProgress);

                // 继续原来的关闭动画，不改变方向
                animDown.Play("close", -1, currentProgress);
                animDown.speed = 1f; // 正常速度，让快速滑动动画继续
            }

            // 目标页：从相应的打开状态继续动画
            if (pageAnimator[targetIndex] != null)
            {
                // 确定目标页应该处于的状态
                // 如果是向左滑动（准备显示后一页），目标页应该从关闭状态打开
                // 如果是向右滑动（准备显示前一页），目标页应该从打开状态开始
                float targetProgress = 0;

                if (targetIndex < recordPage && animLast != null) // 向右滑动
                {
                    // 前一页已经部分打开，继续打开动画
                    targetProgress = Mathf.Abs(animTimeLast);
                }
                else if (targetIndex > recordPage && animNext != null) // 向左滑动
                {
                    // 后一页已经部分打开，继续打开动画
                    targetProgress = Mathf.Abs(animTimeNext);
                }

                targetProgress = Mathf.Clamp01(targetProgress);

                // 继续原来的打开动画，不改变方向
                pageAnimator[targetIndex].Play("open", -1, targetProgress);
                pageAnimator[targetIndex].speed = 1f; // 正常速度
            }
        }
        else
        {
            // 未切换页面：当前页继续打开动画
            if (animDown != null)
            {
                // 从当前进度继续打开
                animDown.Play("open", -1, 1 - Mathf.Abs(animTimeDown));
                animDown.speed = 1f;
            }
        }
        // 停止其他所有动画 - 确保只保留当前页和目标页在动画中
        ResetAllAnimations(targetIndex, isSwitchingPage);
    }

    // 重置所有动画方法
    void ResetAllAnimations(int targetIndex, bool isSwitchingPage)
    {
        for (int i = 0; i < pageAnimator.Length; i++)
        {
            if (pageAnimator[i] == null) continue;
            // 保留当前页和目标页的动画状态
            if (isSwitchingPage)
            {
                // 切换页面：保留当前页和目标页
                if (i == recordPage)
                    continue;
                if (i != targetIndex)
                {
                    pageAnimator[i].Play("close", -1, 1);
                    pageAnimator[i].speed = 0;
                }
            }
            else
            {
                // 未切换页面：只保留当前页
                if (i != recordPage)
                {
                    pageAnimator[i].Play("close", -1, 1);
                    pageAnimator[i].speed = 0;
                }
            }
        }
    }

    /// <summary>
    /// 检查所有动画是否完成
    /// </summary>
    void CheckAnimationsComplete()
    {
        if (isAnimationsComplete) return;

        bool allComplete = true;

        // 检查当前页动画
        if (animDown != null && animDown.speed > 0)
        {
            AnimatorStateInfo stateInfo = animDown.GetCurrentAnimatorStateInfo(0);
            if (!stateInfo.IsName("close") && !stateInfo.IsName("open"))
            {
                allComplete = false;
            }
        }

        if (allComplete)
        {
            isAnimationsComplete = true;
            EnsureFinalAnimationStates();
        }
    }

    // 确保最终动画状态正确
    void EnsureFinalAnimationStates()
    {
        // 当前页：播放打开动画并停止
        if (pageAnimator[currentPageIndex] != null)
        {
            pageAnimator[currentPageIndex].Play("open", -1, 1);
            pageAnimator[currentPageIndex].speed = 0;
        }

        // 其他页：播放关闭动画并停止
        for (int i = 0; i < pageAnimator.Length; i++)
        {
            if (i == currentPageIndex || pageAnimator[i] == null) continue;
            pageAnimator[i].Play("close", -1, 1);
            pageAnimator[i].speed = 0;
        }
    }

    /// <summary>
    /// Each frame covers deltaTime * snapSpeed of the remaining gap; at 60 fps and 15 that is 0.25,
    /// so a 540-unit gap shrinks to 405. If deltaTime is 1/15 s or more, Lerp clamps and the target
    /// is reached in one frame.
    /// </summary>
    void SmoothToTarget()
    {
        if (pages[0] == null) return;

        float targetX = -currentPageIndex * pageSpacing;
        float currentX = pages[0].localPosition.x;
        float t = Time.deltaTime * snapSpeed;

        float newX = Mathf.Lerp(currentX, targetX, t);

        Vector3 currentPos = pages[0].localPosition;
        currentPos.x = newX;
        pages[0].localPosition = currentPos;

        // 移动其他页面
        for (int i = 1; i < pages.Length; i++)
        {
            if (pages[i] == null) continue;
            Vector3 pagePos = currentPos + new Vector3(i * pageSpacing, 0, 0);
            pages[i].localPosition = pagePos;
        }

        // 检查是否到达目标
        if (Mathf.Abs(newX - targetX) < 0.5f)
        {
            currentPos.x = targetX;
            pages[0].localPosition = currentPos;

            // 确保所有页面位置准确
            for (int i = 1; i < pages.Length; i++)
            {
                if (pages[i] == null) continue;
                Vector3 pagePos = currentPos + new Vector3(i * pageSpacing, 0, 0);
                pages[i].localPosition = pagePos;
            }

            currentState = SlideState.Idle;
            EnsureFinalAnimationStates();
        }
    }

    void UpdateCurrentPageIndex()
    {
        if (pages[0] == null) return;

        float currentX = pages[0].localPosition.x;
        // Rounds half up; x = -1620 at a spacing of 1080 gives 1.5 + 0.5 = 2, which is page 2.
        int newIndex = Mathf.FloorToInt(-currentX / pageSpacing + 0.5f);
        newIndex = Mathf.Clamp(newIndex, 0, pages.Length - 1);

        if (newIndex != currentPageIndex)
        {
            currentPageIndex = newIndex;
        }
    }
    #endregion

    #region 公共控制方法
    /// <summary>
    /// 跳转到指定页面
    /// </summary>
    /// <param name="targetIndex">目标页索引</param>
    /// <param name="directJump">是否直接跳转（无动画）</param>
    public void GoToPage(int targetIndex, bool directJump = false)
    {
        // Indices outside the page range are ignored.
        if (targetIndex < 0 || targetIndex >= pages.Length) return;

        // directJump hands off to JumpToPage's timed, eased slide.
        if (directJump)
        {
            // 直接跳转模式
            JumpToPage(targetIndex);
        }
        else
        {
            // 动画过渡模式
            currentPageIndex = targetIndex;

            // Outside a drag, the pages are set to their final positions in this frame and the
            // animators to their end states.
            if (currentState != SlideState.Dragging)
            {
                // 直接设置位置（带动画）
                float targetPos = -currentPageIndex * pageSpacing;
                for (int i = 0; i < pages.Length; i++)
                {
                    if (pages[i] == null) continue;
                    float pagePos = targetPos + i * pageSpacing;
                    pages[i].localPosition = new Vector3(pagePos, 0, 0);
                }
                currentState = SlideState.Idle;
                EnsureFinalAnimationStates();
            }
            else // 如果正在拖动，设置为对齐状态
            {
                currentState = SlideState.Snapping;
            }
        }
    }

    /// <summary>
    /// 切换到下一页
    /// </summary>
    public void NextPage()
    {
        // At the last page the index does not change, so nothing happens; PreviousPage behaves the
        // same at page 0.
        int nextIndex = Mathf.Min(currentPageIndex + 1, pages.Length - 1);
        if (nextIndex != currentPageIndex)
        {
            GoToPage(nextIndex);
        }
    }

    /// <summary>
    /// 切换到上一页
    /// </summary>
    public void PreviousPage()
    {
        int prevIndex = Mathf.Max(currentPageIndex - 1, 0);
        if (prevIndex != currentPageIndex)
        {
            GoToPage(prevIndex);
        }
    }



    /// <summary>
    /// 直接跳转到指定页面（无滑动动画）
    /// </summary>
    public void JumpToPage(int targetIndex)
    {
        if (targetIndex < 0 || targetIndex >= pages.Length) return;
        // A jump to the page already shown does nothing.
        if (targetIndex == currentPageIndex) return;

        // 强制结束当前状态
        if (currentState == SlideState.Dragging)
        {
            // Cancels an active drag so later drag events are ignored; a Snapping state is left as
            // it is until HandleDirectJump sets Idle at completion.
            currentState = SlideState.Idle;
            isDragging = false;
            dragValid = false;
        }

        // 设置跳转参数
        jumpTargetIndex = targetIndex;
        currentJumpMode = JumpMode.Direct;
        jumpProgress = 0f;

        // 起始位置
        jumpStartX = pages[0].localPosition.x;

        // 目标位置
        jumpTargetX = -targetIndex * pageSpacing;

        // 立即更新页面索引
        int oldIndex = currentPageIndex;
        // The index is set at once, because Update skips UpdateCurrentPageIndex while the jump
        // runs.
        currentPageIndex = targetIndex;

        // 处理动画状态
        StopAllAnimations();
        HandleDirectJumpAnimation(oldIndex, targetIndex);

        Debug.Log($"直接跳转到页面 {targetIndex}，起始位置: {jumpStartX}，目标位置: {jumpTargetX}");
    }

    // 停止所有动画
    void StopAllAnimations()
    {
        for (int i = 0; i < pageAnimator.Length; i++)
        {
            if (pageAnimator[i] != null)
                pageAnimator[i].speed = 0;
        }
    }

    // 直接跳转的动画处理
    void HandleDirectJumpAnimation(int fromIndex, int toIndex)
    {
        // 确保所有页面动画状态正确
        for (int i = 0; i < pageAnimator.Length; i++)
        {
            if (pageAnimator[i] == null) continue;

            if (i == toIndex)
            {
                // 目标页：播放打开动画并停止在打开状态
                pageAnimator[i].Play("open", -1, 1f);
            }
            else if (i == fromIndex)
            {
                // 原页面：播放关闭动画并停止在关闭状态
                pageAnimator[i].Play("close", -1, 1f);
            }
            else
            {
                // 其他页面：确保在关闭状态
                if (pageAnimator[i].GetCurrentAnimatorStateInfo(0).IsName("open"))
                {
                    pageAnimator[i].Play("close", -1, 1f);
                }
            }

            pageAnimator[i].speed = 0;
        }
    }

    #endregion
}
