/*
 * Shows or hides a sell price label with its icon, and plays a sell sound when the linked unit
 * button is pressed. The press handler is attached in Awake and plays only while this object is
 * itself active.
 */
using UnityEngine;

public class UnitSellInfo : MonoBehaviour
{
    [SerializeField]
    private UILabel m_SellPrice;

    [SerializeField]
    private GameObject m_SellIcon;

    [SerializeField]
    private string m_SellPriceReplace;

    [SerializeField]
    private AudioPlayer m_SellAudio;

    [SerializeField]
    private UIDisableableButton m_UnitButton;

    public void Awake()
    {
        if(m_UnitButton != null)
        {
            m_UnitButton.OnPressEvent += OnColliderPress;
        }
    }

    public void HideSellInfo()
    {
        m_SellPrice.gameObject.SetActive(false);
        m_SellIcon.SetActive(false);
    }

    public void SetSellPrice(int a_Price, bool a_UseFeedforwardColor)
    {
        m_SellPrice.gameObject.SetActive(true);
        m_SellIcon.SetActive(true);
        // m_SellPriceReplace is the placeholder key passed to the label; "N0" adds group
        // separators and drops decimals, so 12500 becomes "12,500" under an English culture.
        m_SellPrice.localize.ReplacekeyWithString(m_SellPriceReplace, a_Price.ToString("N0"));

        UICommon.UpdateColor(m_SellPrice, ElementStyle.StatsFeedForwardColor, a_UseFeedforwardColor);
    }

    private void OnColliderPress()
    {
        // activeSelf ignores parents, so a hidden parent does not mute the sound.
        if(gameObject.activeSelf && m_SellAudio != null)
        {
            m_SellAudio.Play();
        }
    }
}
