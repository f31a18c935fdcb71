/*
 * Runs a timed pair-matching round. On enable it deals random sprites to the cards in pairs,
 * previews every face and then starts the clock. Clicks go through TestClick: a matched pair is
 * deactivated, and a miss flips both cards back. TestEnd runs every fixed step and after each
 * click. It records a Human win once every card is inactive, or an AI result once time passes
 * partTime, then reports to UnlockController and closes.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
public class MemoryGameController : MonoBehaviour
{

    public Layers Layers;
    public UnlockController UnlockController;
    public Sprite[] Sprites;
    public MemoryGameCard[] GameField;
    public Text Timer;
    bool gameStarted = false;
    float time;
    /// <summary>
    /// A lone first card flips back after this many seconds.
    /// </summary>
    float SELECT_TIME = 3.0f;
    MemoryGameCard selected;
    float selectedTimer = 0;

    int missedPairs = 0;

    Player winner = Player.None;
    /// <summary>
    /// Round limit in seconds.
    /// </summary>
    float partTime = 40.0f;
    void Start()
    {
        for (var i = 0; i < GameField.Length; i++)
        {
            // A per-iteration copy, because a lambda would otherwise capture the single shared
            // for-loop variable.
            var card = i;
            GameField[i].Button.onClick.AddListener(() =>
            {
                OnCardClick(card);
            });
        }
    }


    void FixedUpdate()
    {
        if (gameStarted)
        {
            time += Time.fixedDeltaTime;
            if (selectedTimer > 0)
            {
                selectedTimer -= Time.fixedDeltaTime;
                if (selectedTimer <= 0)
                {
                    if (selected != null)
                    {
                        selected.Hide();
                    }
                    selected = null;
                    selectedTimer = 0;
                }
            }
            // TestEnd clears gameStarted before its wait, so later fixed steps start no second
            // End.
            StartCoroutine(TestEnd());
        }

    }

    void OnGUI()
    {

        // Shows the whole seconds left, truncated and never below 0. Example: time 12.7 shows 27.
        if (partTime - time > 0)
        {
            Timer.text = (int)(partTime - time) + "";
        }
        else
        {
            Timer.text = 0 + "";
        }
    }

    void OnEnable()
    {
        StartCoroutine(Restart());

    }

    public void OnCardClick(int field)
    {
        if (gameStarted)
        {
            StartCoroutine(TestClick(field));
        }
    }

    IEnumerator TestClick(int field)
    {
        // Captured before the 0.1 s wait, since selected can change meanwhile.
        var firstCard = selected;
        var tapped = GameField[field];
        if (selected == null)
        {
            selected = GameField[field];
            selected.Show();
            selectedTimer = SELECT_TIME;
        }
        else
        {
            tapped.Show();
            yield return new WaitForSeconds(0.1f);
            // Tapping the same card twice counts as a miss. Sprites are compared by reference.
            if (firstCard != tapped && firstCard.Image.sprite == tapped.Image.sprite)
            {
                firstCard.gameObject.SetActive(false);
                tapped.gameObject.SetActive(false);
                selected = null;
                selectedTimer = 0;
            }
            else
            {
                tapped.Hide();
                firstCard.Hide();
                missedPairs += 1;
                selected = null;
            }
        }

        StartCoroutine(TestEnd());

    }

    IEnumerator TestEnd()
    {
        if (time > partTime)
        {
            winner = Player.AI;
        }
        else
        {
            // Counts inactive, that is matched, cards.
            var active = 0;
            for (var i = 0; i < GameField.Length; i++)
            {
                if (!GameField[i].gameObject.activeSelf)
                {
                    active += 1;
                }
            }
            if (active == GameField.Length)
            {
                winner = Player.Human;
            }
            else
            {
                yield break;
            }
        }
        gameStarted = false;
        yield return new WaitForSeconds(0.5f);
        End();
    }

    void End()
    {
        gameStarted = false;
        switch (winner)
        {
            case Player.Human:
                UnlockController.OnSuccessUnlock();
                break;
            case Player.AI:
                UnlockController.OnFailUnlock();
                Layers.ShowInterstitial();
                break;
        }

        Close(true);
    }

    IEnumerator Restart()
    {
        // The result stays AI unless TestEnd finds every card cleared.
        winner = Player.AI;
        time = 0;
        gameStarted = false;
        selected = null;
        selectedTimer = 0;
        var allImages = new List<Sprite>();
        var selectedImages = new List<Sprite>();
        allImages.AddRange(Sprites);

        // Needs Sprites to hold at least half as many entries as there are cards. Example: 12
        // cards draw 6 distinct sprites, and each is placed twice.
        for (var i = 0; i < GameField.Length / 2; i++)
        {
            var idx = Random.Range(0, allImages.Count);
            var selectedImage = allImages[idx];
            allImages.Remove(selectedImage);
            selectedImages.Add(selectedImage);
        }

        allImages.Clear();
        allImages.AddRange(selectedImages);
        allImages.AddRange(selectedImages);
        // Shuffles by sorting on random keys.
        var randomImages = allImages.OrderBy(x => Random.Range(0, allImages.Count));
        var index = 0;
        foreach(var image in randomImages)
        {
            GameField[index].Image.sprite = image;
            GameField[index].gameObject.SetActive(true);
            GameField[index].Hide();
            index++;
        }
        // Cards are revealed 0.05 s apart, held for 4 s, then hidden. Clicks are ignored until
        // gameStarted turns true.
        for (var i = 0; i < GameField.Length; i++)
        {
            GameField[i].Show();
            yield return new WaitForSeconds(0.05f);
        }

        yield return new WaitForSeconds(4);

        for (var i = 0; i < GameField.Length; i++)
        {
            GameField[i].Hide();
            yield return new WaitForSeconds(0.05f);
        }
        gameStarted = true;
    }

    public void Close(bool hasWinner)
    {
        gameObject.SetActive(false);
    }
}
