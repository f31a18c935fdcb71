/*
 * Shows a consent panel only in listed regions and only until a choice is saved as the "NPA"
 * PlayerPrefs value: 0 from ClickYes, 1 from ClickNo. Every path, whether a button press, a stored
 * choice or an unlisted region, ends in GDPRFinish, which starts ads through Layers.
 */
using UnityEngine;

public class GDPR : MonoBehaviour
{
    public GameObject panel;
    public GameObject nextPanel;
    public string GDPRLink;
    public GameObject gdprButton;
    public Layers Layers;

    public void ClickYes()
    {
        PlayerPrefs.SetInt("NPA", 0);
        PlayerPrefs.Save();

        GDPRFinish();
    }

    public void ClickNo()
    {
        PlayerPrefs.SetInt("NPA", 1);
        PlayerPrefs.Save();

        GDPRFinish();
    }

    public void ClickURL()
    {
        Application.OpenURL(GDPRLink);
    }

    /// <summary>
    /// Shared final step. nextPanel may be unassigned, but Layers and panel must be set.
    /// </summary>
    void GDPRFinish()
    {
        if (nextPanel)
        {
            nextPanel.SetActive(true);
        }

        Layers.StartAds();

        panel.SetActive(false);
    }

    void Start()
    {
        var regions = "AT BE BG HR CY CZ DK EE FI FR DE GR HU IE IT LV LT LU MT NL PL PT RO SK SI ES SE GB GF GP MQ ME YT RE MF GI AX PM GL BL SX AW CW WF PF NC TF AI BM IO VG KY FK MS PN SH GS TC AD LI MC SM VA JE GG GI CH";

        var region = PreciseLocale.GetRegion();
        // A plain substring test on the space-separated code list.
        if (regions.Contains(region))
        {
            // The -1 default means no choice has been saved yet.
            int pref = PlayerPrefs.GetInt("NPA", -1);

            if (pref < 0)
            {
                panel.SetActive(true);
            }
            else
            {
                GDPRFinish();
            }

            if (gdprButton)
            {
                gdprButton.SetActive(true);
            }
        }
        else
        {
            if (gdprButton)
            {
                gdprButton.SetActive(false);
            }

            GDPRFinish();
        }
    }
}
