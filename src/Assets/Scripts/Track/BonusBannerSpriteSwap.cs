/*
 * Sets the bonus banner's foreground and background to the sprite pair for the account language,
 * once, at Start. Each branch compares the code from AccountManager with a fixed string using
 * ordinal, case-sensitive equality and assigns one pair. Codes with no branch leave both images
 * with their sprites from the scene. The vt-prefixed pair is used for code "vn", and the Russian
 * branch sits near the end of the chain even though its fields are declared third. Language() is
 * called again for each comparison until one matches.
 */
using UnityEngine;

public class BonusBannerSpriteSwap : MonoBehaviour {
	
	
	public Sprite chineseBonusForegroundSprite;
	public Sprite chineseBonusBackgroundSprite;
	

	public Sprite tradChineseBonusForegroundSprite;
	public Sprite tradChineseBonusBackgroundSprite;
	
	public Sprite ruBonusForegroundSprite;
	public Sprite ruBonusBackgroundSprite;
	
	public Sprite jpBonusForegroundSprite;
	public Sprite jpBonusBackgroundSprite;
	
	public Sprite krBonusForegroundSprite;
	public Sprite krBonusBackgroundSprite;
	
	public Sprite esBonusForegroundSprite;
	public Sprite esBonusBackgroundSprite;
	
	public Sprite grBonusForegroundSprite;
	public Sprite grBonusBackgroundSprite;
	
	public Sprite itBonusForegroundSprite;
	public Sprite itBonusBackgroundSprite;

	public Sprite ptBonusForegroundSprite;
	public Sprite ptBonusBackgroundSprite;
	
	public Sprite vtBonusForegroundSprite;
	public Sprite vtBonusBackgroundSprite;

	public Sprite thBonusForegroundSprite;
	public Sprite thBonusBackgroundSprite;
	
	/// <summary>
	/// Target images; both must be assigned in the scene for any matching language.
	/// </summary>
	public UnityEngine.UI.Image  bonusForegroundImage;
	public UnityEngine.UI.Image  bonusBackgroundImage;
	
	/// <summary>
	/// Runs once at Start, so a language change afterwards doesn't update the banner.
	/// </summary>
	void Start () {
		if(AccountManager.Instance.Language() == "zh"){
				bonusBackgroundImage.sprite = chineseBonusBackgroundSprite;
				bonusForegroundImage.sprite = chineseBonusForegroundSprite;
		}else if(AccountManager.Instance.Language() == "zht"){
				bonusBackgroundImage.sprite = tradChineseBonusBackgroundSprite;
				bonusForegroundImage.sprite = tradChineseBonusForegroundSprite;
		}else if(AccountManager.Instance.Language() == "ja"){
				bonusBackgroundImage.sprite = jpBonusBackgroundSprite;
				bonusForegroundImage.sprite = jpBonusForegroundSprite;
		}else if(AccountManager.Instance.Language() =="ko"){
				bonusBackgroundImage.sprite = krBonusBackgroundSprite;
				bonusForegroundImage.sprite = krBonusForegroundSprite;
		}else if(AccountManager.Instance.Language() == "es"){
				bonusBackgroundImage.sprite = esBonusBackgroundSprite;
				bonusForegroundImage.sprite = esBonusForegroundSprite;
		}else if(AccountManager.Instance.Language() == "gr"){
				bonusBackgroundImage.sprite = grBonusBackgroundSprite;
				bonusForegroundImage.sprite = grBonusForegroundSprite;
		}else if(AccountManager.Instance.Language() == "it"){
				bonusBackgroundImage.sprite = itBonusBackgroundSprite;
				bonusForegroundImage.sprite = itBonusForegroundSprite;
		}else if(AccountManager.Instance.Language() == "pt"){
				bonusBackgroundImage.sprite = ptBonusBackgroundSprite;
				bonusForegroundImage.sprite = ptBonusForegroundSprite;
        }else if(AccountManager.Instance.Language() == "ru"){
				bonusBackgroundImage.sprite = ruBonusBackgroundSprite;
				bonusForegroundImage.sprite = ruBonusForegroundSprite;
        }else if(AccountManager.Instance.Language() == "vn"){
				bonusBackgroundImage.sprite = vtBonusBackgroundSprite;
				bonusForegroundImage.sprite = vtBonusForegroundSprite;
		}else if(AccountManager.Instance.Language() == "th"){
			bonusBackgroundImage.sprite = thBonusBackgroundSprite;
			bonusForegroundImage.sprite = thBonusForegroundSprite;
		}
	}
	
}
