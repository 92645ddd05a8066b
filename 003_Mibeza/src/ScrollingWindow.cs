/*
 * Pages a row or column of child elements by sliding the content holder with a DOTween animation,
 * a fixed step of elements at a time. Init reads the layout group's spacing and orientation and
 * collects the BSButtons, and Start then snaps to the first element. Previous, Next and GoTo move
 * firstVisibleIndex, tween the holder to it and refresh the arrow buttons. OnChange and OnPopulate
 * let listeners such as page indicators follow along. BSButtons are switched off during a scroll,
 * and only those in view are switched back on when it ends.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using DG.Tweening;
using Mibeza.Audio;
using Mibeza.Utility;

public class ScrollingWindow : MonoBehaviour
{
	[SerializeField] private RectTransform contentHolder;

	[Tooltip("Number of elements per page. Note this should be done by setting the correct child size")]
	[SerializeField] private int numElementsPerPage = 3;

	[Header("Buttons")]
	[SerializeField] private Button previousButton;
	[SerializeField] private Button nextButton;
	[SerializeField] private int scrollIncrement = 1;

	int firstVisibleIndex;

	bool vertical = false;

	BSButton[] bsButtons;

	public int NumPages
	{
		get
		{
			// This counts scroll positions. With 7 elements, 3 per page and an increment of 1
			// there are ceil(4/1) + 1 = 5 pages; with an increment of 3 there are ceil(4/3) + 1 =
			// 3.
			if (NumElements > numElementsPerPage)
				return Mathf.CeilToInt((float)(NumElements - numElementsPerPage) / scrollIncrement) + 1;
			else
				return 1;
		}
	}
	public int ActivePage
	{
		get
		{
			// With an increment other than 1, the page is firstVisibleIndex divided by elements
			// per page, so index 6 with 3 per page is page 2. With an increment of 1, each step is
			// a page.
			if (scrollIncrement != 1)
				return Mathf.FloorToInt(firstVisibleIndex / numElementsPerPage);
			else return firstVisibleIndex;
		}
	}

	float TotalWidth { get { return contentHolder.rect.size.x; } }
	float TotalHeight { get { return contentHolder.rect.size.y; } }
	float ElementWidth
	{
		get
		{
			if (NumElements <= 1)
			{
				return TotalWidth;
			}
			// The holder's full width is split among all children, not just the visible ones: a
			// width of 300 with 3 children and spacing 10 gives (300 - 20) / 3 ≈ 93.3.
			return (TotalWidth - spacing * (NumElements - 1)) / NumElements;
		}
	}

	float ElementHeight
	{
		get
		{
			if (NumElements <= 1)
			{
				return TotalHeight;
			}
			return (TotalHeight - spacing * (NumElements - 1)) / NumElements;
		}
	}

	int NumElements { get { return contentHolder.childCount; } }

	float spacing;
	const float ScrollTime = 0.3f;

	void Validate()
	{
		if (contentHolder == null)
		{
			Debug.LogError("contentHolder is null");
			return;
		}
	}

	public event Action OnChange;

	public event Action OnPopulate;

	public void GoTo(int itemIndex)
	{
		if (itemIndex >= 0 && itemIndex < NumElements)
		{
			// Snaps to the start of the page that holds the item, so item 7 with 3 per page gives
			// index 6.
			firstVisibleIndex = Mathf.FloorToInt(itemIndex / numElementsPerPage) * numElementsPerPage;
			SetFirstVisibleElementTo(firstVisibleIndex, true);
			UpdateButtonsState();
		}
	}

	public void Init()
	{
		Validate();
		// The i-th BSButton found here is treated as element i by IsElementVisible.
		bsButtons = contentHolder.GetComponentsInChildren<BSButton>();

		Vector3 rectSize = contentHolder.rect.size;
		spacing = contentHolder.GetComponent<HorizontalOrVerticalLayoutGroup>().spacing;
		vertical = contentHolder.GetComponent<VerticalLayoutGroup>() != null;

		UpdateElementVRButtons(true);
		OnPopulate?.Invoke();
	}

	public void OnEnable()
	{
		previousButton?.onClick.AddListener(Previous);
		nextButton?.onClick.AddListener(Next);
	}

	public void OnDisable()
	{
		previousButton?.onClick.RemoveListener(Previous);
		nextButton?.onClick.RemoveListener(Next);
	}

	public void Previous()
	{
		if (CanGoPrevious())
		{
			firstVisibleIndex = Mathf.Max(firstVisibleIndex - scrollIncrement, 0);
			SetFirstVisibleElementTo(firstVisibleIndex, true);
			UpdateButtonsState();
		}
	}

	public void Next()
	{
		if (CanGoNext())
		{
			firstVisibleIndex = Mathf.Min(firstVisibleIndex + scrollIncrement, NumElements);
			SetFirstVisibleElementTo(firstVisibleIndex, true);
			UpdateButtonsState();
		}
	}

	public bool CanGoNext()
	{
		// This stops once the last element is in view, for any increment.
		if (scrollIncrement == 1)
			return NumElements - numElementsPerPage - firstVisibleIndex > 0;
		else
			return NumElements - numElementsPerPage - firstVisibleIndex > 0;
	}

	public bool CanGoPrevious()
	{
		return firstVisibleIndex > 0;
	}

	void UpdateButtonsState()
	{
		if (nextButton != null)
		{
			nextButton.interactable = CanGoNext();
		}

		if (previousButton != null)
		{
			previousButton.interactable = CanGoPrevious();
		}
	}

	void SetFirstVisibleElementTo(int index, bool animate = true)
	{
		// Horizontal content moves left by one element plus spacing per index, while vertical
		// content moves up.
		float pos = (vertical ? (ElementHeight + spacing) : (-(ElementWidth + spacing))) * index;
		Vector2 newPos = vertical ? new Vector2(0, pos) : new Vector2(pos, 0.0f);

		UpdateElementVRButtons(false);
		contentHolder.DOAnchorPos(newPos, animate ? ScrollTime : 0).OnComplete(() =>
		{
			UpdateElementVRButtons(true);
		});

		if (animate)
		{
			AudioController.Instance?.PlayUI(UISounds.Move);
		}

		// OnChange fires as the tween starts, not when it completes.
		OnChange?.Invoke();
	}

	bool IsElementVisible(int elementIndex)
	{
		return elementIndex >= firstVisibleIndex && elementIndex < firstVisibleIndex + numElementsPerPage;
	}

	void UpdateElementVRButtons(bool on)
	{
		if (contentHolder == null)
		{
			Debug.LogError("contentHolder is null");
			return;
		}

		for (int i = 0; i < bsButtons.Length; ++i)
		{
			bsButtons[i].enabled = on && IsElementVisible(i);
		}
	}

	private void Start()
	{
		Init();
		SetFirstVisibleElementTo(0, false);
		UpdateButtonsState();
	}
}
