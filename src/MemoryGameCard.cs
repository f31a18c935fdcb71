/*
 * Switches one memory card between face up, with the picture over the white card face, and face
 * down, with the picture hidden and the card back shown.
 */
using UnityEngine;
using UnityEngine.UI;

public class MemoryGameCard : MonoBehaviour
{
    public Image Image;
    public Image Background;
    public Button Button;
    public Sprite CardBack;
    public Sprite CardWhite;
    public void Show()
    {
        Image.gameObject.SetActive(true);
        Background.sprite = CardWhite;
    }

    public void Hide()
    {
        Image.gameObject.SetActive(false);
        Background.sprite = CardBack;
    }
}
