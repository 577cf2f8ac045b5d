/*
 * Shows one upgrade slot of an energy mine. SetSlot turns the slot's built-to-cost ratio into a
 * progress bar width and icon opacity, and picks the icon from GameSpace sprites by upgrade type.
 * Pointer enter and exit show the delete button only over a slot that has an icon.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class EnergyMineUpgradeSlot : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
	public Image image;
	public GameObject progressBar;
	public GameObject deleteButton;

	private float _builtAmt;
	/// <summary>
	/// Clamped to 0..1. The bar is 36 wide when full and is visible only strictly between 0 and 1,
	/// so 0.5 gives width 18. Below 1 the icon is drawn at quarter alpha.
	/// </summary>
	private float builtAmt
	{
		set
		{
			_builtAmt = value;

			if (_builtAmt > 1f)
			{
				_builtAmt = 1f;
			}
			else if (_builtAmt < 0f)
			{
				_builtAmt = 0f;
			}

			RectTransform rt = progressBar.transform as RectTransform;
			rt.sizeDelta = new Vector2(_builtAmt * 36f, rt.sizeDelta.y);

			if (_builtAmt >= 1f)
			{
				if (progressBar.activeSelf)
				{
					progressBar.SetActive(false);
				}
			}
			else if (_builtAmt > 0f)
			{
				if (!progressBar.activeSelf)
				{
					progressBar.SetActive(true);
				}
			}
			else
			{
				if (progressBar.activeSelf)
				{
					progressBar.SetActive(false);
				}
			}

			if (_builtAmt < 1f)
			{
				image.color = new Color(1f, 1f, 1f, 0.25f);
			}
			else if (_builtAmt == 1f)
			{
				image.color = new Color(1f, 1f, 1f, 1f);
			}

		}
		get
		{
			return _builtAmt;
		}
	}

	public void SetSlot(EnergyMine.UpgradeSlot us)
	{
		if (us == null)
		{
			builtAmt = 0;
			// Set after builtAmt, whose setter would otherwise leave the empty slot at quarter
			// alpha.
			image.color = new Color(1, 1, 1, 0);
			image.sprite = null;
		}
		else
		{
			builtAmt = ((float)us.builtAmt)/ ((float)us.buildCost);

			image.sprite = GetImage(us);
		}
	}

	Sprite GetImage(EnergyMine.UpgradeSlot us)
	{

		if (us.upgradeType == EnergyMine.UPGRADE_TYPE.RANGE)
		{
			return GameSpace.instance.upgradeRangeSprite;
		}
		else if (us.upgradeType == EnergyMine.UPGRADE_TYPE.AMP)
		{
			return GameSpace.instance.upgradeAmpSprite;
		}
		else if (us.upgradeType == EnergyMine.UPGRADE_TYPE.PHALANX)
		{
			return GameSpace.instance.upgradePhalanxSprite;
		}

		return null;
	}

	public void OnPointerEnter(PointerEventData eventData)
	{
		if (image.sprite != null)
		{
			deleteButton.SetActive(true);
		}
		else
		{
			deleteButton.SetActive(false);
		}
	}

	public void OnPointerExit(PointerEventData eventData)
	{
		deleteButton.SetActive(false);
	}
}
