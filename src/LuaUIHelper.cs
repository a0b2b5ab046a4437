/*
 * Gives Lua a stacked toast-message display plus small wrappers for delays, button listeners,
 * Animator queries and sibling order. Messages are pooled MessageItem objects cloned from the
 * prefab passed to SetMsgPrefab, which must be called before ShowInfo does anything. Each new
 * message goes in at index 0 of activeMessages, and every change to that list recomputes target Y
 * positions, so index i sits i spacings above startYPosition. Update ages Active messages, starts
 * their fade once their lifetime is reached, and eases them toward their targets. When the last
 * one is recycled, the Lua end callback runs.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System.Linq;
using UnityEngine.Events;
using LuaInterface;

public class LuaUIHelper : MonoBehaviour
{
    float messageDuration = 2f;
    float appearDuration = 0.3f;
    float disappearDuration = 0.5f;
    float startYPosition = -100f;
    float moveSpeed = 8f;
    float spacingMultiplier = 1.2f; // 消息间距倍数，1.2意味着比默认高度多20%的间距

    private Stack<MessageItem> msgPool = new Stack<MessageItem>();
    private GameObject msgPrefab;
    private List<MessageItem> activeMessages = new List<MessageItem>();
    private float messageHeight = 60f; // 消息框高度，用于计算间距
    private bool isInitialized;
    LuaFunction onAllMessagesDisappeared;
    /// <summary>
    /// Height comes from the prefab's RectTransform. The Image branch reads the RectTransform of
    /// the same GameObject, so it gives the same height. If neither component is found, the 60
    /// default stays.
    /// </summary>
    public void SetMsgPrefab(GameObject prefab, LuaFunction onMsgEnd)
    {
        msgPrefab = prefab;
        onAllMessagesDisappeared = onMsgEnd;

        // 从prefab获取高度信息
        RectTransform rect = prefab.GetComponent<RectTransform>();
        if (rect != null)
            messageHeight = rect.rect.height;
        Image bgImage = prefab.GetComponent<Image>();
        if (bgImage != null)
        {
            RectTransform imageRect = bgImage.GetComponent<RectTransform>();
            messageHeight = imageRect.rect.height;
        }

        isInitialized = true;
    }

    public void ShowInfo(string strMsg)
    {
        // Calls made before SetMsgPrefab are dropped, since there is no prefab to clone yet.
        if (!isInitialized) return;

        MessageItem msg = GetMessageItem();
        msg.Initialize(strMsg, this, messageDuration);

        // 将新消息添加到列表开头
        activeMessages.Insert(0, msg);

        // 更新所有消息的目标位置
        UpdateAllTargetPositions();

        // Targets are set before Show starts because Show interpolates toward targetY. Index 0
        // gets startYPosition, and each older message moves one spacing further from it.
        StartCoroutine(msg.Show());
    }

    /// <summary>
    /// Reuses a pooled item when there is one. Otherwise it clones the prefab under the prefab's
    /// own parent with worldPositionStays false, so new items share the prefab's layout space.
    /// </summary>
    private MessageItem GetMessageItem()
    {
        if (msgPool.Count > 0)
        {
            MessageItem msg = msgPool.Pop();
            msg.gameObject.SetActive(true);
            return msg;
        }
        // 创建新的消息对象
        GameObject newMsgObj = Instantiate(msgPrefab, msgPrefab.transform.parent, false);
        return new MessageItem(newMsgObj);
    }

    private float GetSpacing()
    {
        return messageHeight * spacingMultiplier;
    }

    private void UpdateAllTargetPositions()
    {
        float spacing = GetSpacing();

        for (int i = 0; i < activeMessages.Count; i++)
        {
            // With the default height 60 and multiplier 1.2 the spacing is 72, so indices 0, 1 and
            // 2 target -100, -28 and 44.
            float targetY = startYPosition + (i * spacing);
            activeMessages[i].SetTargetY(targetY);
        }
    }

    void Update()
    {
        for (int i = 0; i < activeMessages.Count; i++)
        {
            MessageItem msg = activeMessages[i];
            msg.UpdateMessage(Time.deltaTime);

            // 检查是否需要开始消失
            if (msg.ShouldDisappear() && msg.currentState != MessageState.Disappearing)
            {
                // StartCoroutine runs Disappear up to its first yield at once, so the state is
                // already Disappearing on later frames and the fade starts only once per message.
                StartCoroutine(HandleMessageDisappear(msg));
            }

            // 更新位置
            if (msg.currentState == MessageState.Active || msg.currentState == MessageState.Appearing)
            {
                // The lerp fraction is moveSpeed times deltaTime; at 60 fps that is about 0.13 of
                // the remaining distance per frame.
                msg.UpdatePosition(Time.deltaTime * moveSpeed);
            }
        }

    }

    IEnumerator HandleMessageDisappear(MessageItem msg)
    {
        yield return StartCoroutine(msg.Disappear());

        // 移除并回收
        if (activeMessages.Contains(msg))
        {
            // Removal and pooling wait until the fade finishes, and happen only if the message is
            // still listed. The remaining messages then get new targets that close the gap.
            activeMessages.Remove(msg);
            ReturnToPool(msg);

            // 消息消失后，其他消息需要向上移动
            UpdateAllTargetPositions();

            // 检查是否所有消息都已消失
            CheckAllMessagesDisappeared();
        }
    }
    void CheckAllMessagesDisappeared()
    {
        if (activeMessages.Count == 0 && onAllMessagesDisappeared != null)
        {
            // Fires every time the list becomes empty after a removal, not just the first time.
            onAllMessagesDisappeared.Call();
        }
    }

    void ReturnToPool(MessageItem msg)
    {
        // The item is hidden and reset before pooling. GetMessageItem reactivates it, and
        // Initialize sets its text, position and alpha before it is shown again.
        msg.gameObject.SetActive(false);
        msg.Reset();
        msgPool.Push(msg);
    }

    public Text[] GetAllText(GameObject go)
    {//获取指定层级下的文本(排除tag为untext的)
        // The true argument includes inactive children, and each call builds a new array.
        return go.GetComponentsInChildren<Text>(true).Where(text => !text.CompareTag("untext")).ToArray();
    }

    public void DelayAction(float floTime, LuaFunction func)
    {
        StartCoroutine(_delayAction(floTime, func));
    }

    /// <summary>
    /// WaitForSeconds uses scaled time. If this component is destroyed or its GameObject
    /// deactivated first, the coroutine stops and func is not called.
    /// </summary>
    IEnumerator _delayAction(float floTime, LuaFunction func)
    {
        yield return new WaitForSeconds(floTime);
        func.Call();
    }

    /// <summary>
    /// Each call adds another listener, so registering the same button twice makes one click call
    /// Lua twice.
    /// </summary>
    public void AddButtonClick(Button button,LuaFunction func)
    {
        if (button == null || func == null) return;
        button.onClick.AddListener(() =>
        {
            func.Call();
        });
    }

    public void AddButtonClickWithGameObject(Button button, LuaFunction func)
    {
        if (button == null || func == null) return;
        // The GameObject is captured once and passed to Lua as the click argument.
        GameObject go = button.gameObject;
        button.onClick.AddListener(() =>
        {
            func.Call(go);
        });
    }

    /// <summary>
    /// index is captured by value when the listener is added, so each button registered in a loop
    /// reports its own index.
    /// </summary>
    public void AddButtonClick(Button button, LuaFunction func, int index)
    {
        if (button == null || func == null) return;
        button.onClick.AddListener(() =>
        {
            func.Call(index);
        });
    }

    /// <summary>
    /// Reads layer 0 only. With boo true the raw normalizedTime is returned, counting loops (2.25
    /// means a quarter into the third pass); otherwise only the fractional part, 0.25, is returned.
    /// </summary>
    public float GetAnimatorAormalizedTime(Animator a, bool boo)
    {
        AnimatorStateInfo t = a.GetCurrentAnimatorStateInfo(0);
        if (boo)
            return t.normalizedTime;
        return t.normalizedTime % 1;
    }

    public float GetAnimtorTotalTime(Animator a) 
    {
        // Length in seconds of the current state on layer 0.
        return a.GetCurrentAnimatorStateInfo(0).length;
    }

    public bool GetAnimatorIsName(Animator a,string strName)
    {
        AnimatorStateInfo t = a.GetCurrentAnimatorStateInfo(0);
        return t.IsName(strName);
    }

    public void SetGameObjectLastSibling(GameObject go) 
    {
        go.transform.SetAsLastSibling();
    }

    private enum MessageState
    {
        WaitingToShow,   // 等待显示
        Appearing,       // 正在出现
        Active,          // 活跃状态
        Disappearing     // 正在消失
    }

    // 单个消息项类
    private class MessageItem
    {
        public GameObject gameObject;
        public RectTransform rect;
        public Text text;
        public CanvasGroup canvasGroup;
        public Image backgroundImage;

        private LuaUIHelper manager;
        private MessageState _currentState;
        public MessageState currentState => _currentState;

        // 职责分离：分开存储目标值和实际值
        private float currentY;      // 当前Y位置
        private float targetY;       // 目标Y位置

        // 动画进度
        private float appearProgress;
        private float lifeTime;
        private float maxLifeTime;

        /// <summary>
        /// Expects the message Text on the first child. A CanvasGroup is added when missing so the
        /// alpha fades work.
        /// </summary>
        public MessageItem(GameObject go)
        {
            gameObject = go;
            rect = go.GetComponent<RectTransform>();
            text = go.transform.GetChild(0).GetComponent<Text>();
            backgroundImage = go.GetComponent<Image>();
            canvasGroup = go.GetComponent<CanvasGroup>();
            if (canvasGroup == null)
            {
                canvasGroup = go.AddComponent<CanvasGroup>();
            }
        }

        public void Initialize(string message, LuaUIHelper manager, float duration)
        {
            this.manager = manager;
            maxLifeTime = duration;

            // 设置文本
            text.text = message;

            _currentState = MessageState.WaitingToShow;
            appearProgress = 0f;
            lifeTime = 0f;

            // 初始位置 - 初始位置就在下方，看起来像是直接从下方出现
            float spacing = manager.GetSpacing();
            // Starts one spacing plus 50 units below startYPosition and fully transparent, so Show
            // slides it up into place; with spacing 72 that is -222.
            currentY = manager.startYPosition - spacing - 50;
            rect.anchoredPosition = new Vector2(0, currentY);
            canvasGroup.alpha = 0;

            if (backgroundImage != null)
            {
                backgroundImage.enabled = true;
            }

            gameObject.SetActive(true);
        }

        // 设置目标位置
        public void SetTargetY(float y)
        {
            targetY = y;
        }

        public void UpdateMessage(float deltaTime)
        {
            // Lifetime counts only while Active, so the appear animation does not use up
            // messageDuration.
            if (_currentState == MessageState.Active)
            {
                lifeTime += deltaTime;
            }
        }

        public bool ShouldDisappear()
        {
            return _currentState == MessageState.Active && lifeTime >= maxLifeTime;
        }

        // 出现动画
        public IEnumerator Show()
        {
            _currentState = MessageState.Appearing;

            float timer = 0f;
            // targetY is read on every loop, so a newer message arriving mid-animation retargets
            // this one. The cubic ease-out 1-(1-p)^3 gives 0.875 at p = 0.5. Update also calls
            // UpdatePosition while Appearing, but coroutines run after Update, so this loop's
            // position wins each frame.
            float startY = currentY;

            while (timer < manager.appearDuration)
            {
                timer += Time.deltaTime;
                appearProgress = timer / manager.appearDuration;

                // 缓动函数 - 先快后慢
                float easedProgress = 1 - Mathf.Pow(1 - appearProgress, 3);

                // 动画过程中使用固定的目标位置进行插值
                float newY = Mathf.Lerp(startY, targetY, easedProgress);
                currentY = newY;
                rect.anchoredPosition = new Vector2(0, newY);
                canvasGroup.alpha = Mathf.Lerp(0, 1, easedProgress);

                yield return null;
            }

            // 确保最终位置准确
            _currentState = MessageState.Active;
            currentY = targetY;
            rect.anchoredPosition = new Vector2(0, targetY);
            canvasGroup.alpha = 1;
            // lifeTime restarts here, so the full messageDuration counts from the moment the
            // message is fully shown.
            lifeTime = 0f;
        }

        // 消失动画
        public IEnumerator Disappear()
        {
            // Setting Disappearing before the first yield stops Update from starting a second fade
            // or moving the item.
            _currentState = MessageState.Disappearing;

            float timer = 0f;
            float startY = currentY;
            float disappearY = startY + 50; // 向上消失

            while (timer < manager.disappearDuration)
            {
                timer += Time.deltaTime;
                float progress = timer / manager.disappearDuration;

                // 加速效果
                float easedProgress = Mathf.Pow(progress, 3);

                // 消失动画直接修改实际位置
                rect.anchoredPosition = new Vector2(0, Mathf.Lerp(startY, disappearY, easedProgress));
                canvasGroup.alpha = Mathf.Lerp(1, 0, easedProgress);

                yield return null;
            }

            canvasGroup.alpha = 0;
            rect.anchoredPosition = new Vector2(0, disappearY);
        }

        // 在Update中调用，用于平滑移动到目标位置
        public void UpdatePosition(float speed)
        {
            // Within 0.1 units of the target, Active items snap to targetY. Appearing items are
            // left to Show.
            if ((_currentState == MessageState.Active || _currentState == MessageState.Appearing) &&
                Mathf.Abs(currentY - targetY) > 0.1f)
            {
                // 向目标位置平滑移动
                currentY = Mathf.Lerp(currentY, targetY, speed);
                rect.anchoredPosition = new Vector2(0, currentY);
            }
            else if (_currentState == MessageState.Active)
            {
                // 接近目标位置时，直接设置以减少抖动
                currentY = targetY;
                rect.anchoredPosition = new Vector2(0, targetY);
            }
        }

        public void Reset()
        {
            // Returns the pooled item to WaitingToShow at the origin; Initialize overwrites these
            // values on reuse.
            _currentState = MessageState.WaitingToShow;
            appearProgress = 0f;
            lifeTime = 0f;
            canvasGroup.alpha = 0;
            rect.anchoredPosition = Vector2.zero;
        }
    }
}
