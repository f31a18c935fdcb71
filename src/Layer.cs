/*
 * Models one node of a layer tree that selects numbered parts and shows them as UI Images. SetPart
 * records selections in currentParts and routes them through OnAdd, OnSet or OnRemove. A layer
 * with no children then creates, swaps or destroys an Image. A parent instead passes the same
 * number to each child's SetPart. Sprites come from Resources under "images/" plus title and
 * number, and are offset by the Layers.paddings entry with the same key. SetContainer must be
 * called before a leaf adds its first image.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class Layer {
    public Layer(string _title, int _z, string _tag, bool _multiselect, bool _nullable, bool _colorize, bool _colorizeManager, Image _imagePrefab) {
        images = new LinkedList<Image>();
        imagesLinks = new Dictionary<int, Image>();
        title = _title;
        z = _z;
        tag = _tag;
        multiselect = _multiselect;
        nullable = _nullable;
        colorize = _colorize;
        color = Color.white;
        colorizeManager = _colorizeManager;
        currentParts = new List<int>();
        imagePrefab = _imagePrefab;
    }

    /// <summary>
    /// When this list is non-empty the layer keeps no images of its own and forwards every part
    /// change to its children.
    /// </summary>
    List<Layer> childs = new List<Layer>();

    string title;
    int z;
    string tag;
    Color color;

    bool multiselect;
    bool nullable;
    bool colorize;
    bool colorizeManager;

    bool visible = false;

    /// <summary>
    /// Only counted by AddPart, and reported by Size and ToString.
    /// </summary>
    int partsNum = 0;

    int lastSize = 1;

    private GameObject container;
    private Image imagePrefab;
    /// <summary>
    /// images and imagesLinks are kept in step: each image is listed here and stored under its part
    /// id, except after SetCustomImage, which clears the links.
    /// </summary>
    private LinkedList<Image> images;
    private Dictionary<int, Image> imagesLinks;

    private int unlockedImagesCount;
    private int imagesCount;
    /// <summary>
    /// Selected part ids in order. Index 0 is the single selection that OnSet replaces.
    /// </summary>
    private List<int> currentParts;

    public void SetContainer(GameObject _container)
    {
        container = _container;
    }

    /// <summary>
    /// Puts a sprite built from the texture (centred pivot, 100 pixels per unit) on the first
    /// image, which must exist. Marks the selection as int.MinValue, so no real part id counts as
    /// selected.
    /// </summary>
    public void SetCustomImage(Texture2D texture)
    {
        imagesLinks.Clear();
        currentParts.Clear();
        currentParts.Add(int.MinValue);

        var image = images.First.Value;

        var rect = new Rect(0f, 0f, texture.width, texture.height);
        var sprite = Sprite.Create(texture, rect, new Vector2(0.5f, 0.5f), 100f);

        image.sprite = sprite;
    }

    public Sprite GetCustomImage()
    {
        var image = images.First.Value;

        return image.sprite;
    }

    /// <summary>
    /// Reuses the first image for part id. It moves to the end of the list, is re-keyed from oldId
    /// to id and resized to the new sprite. A missing sprite removes oldId instead, and a layer
    /// with no images adds a fresh one.
    /// </summary>
    public void SetImageForPart(int oldId, int id)
    {
        if (images.Count > 0)
        {
            var sprite = LoadSprite(id);
            if (sprite != null)
            {
                var image = images.First.Value;
                images.Remove(image);
                imagesLinks.Remove(oldId);

                image.sprite = sprite;
                image.SetNativeSize();
                // Example: if paddings["T_3"] holds {x, 10, 20}, the image is placed at (-10,
                // -20).
                image.rectTransform.anchoredPosition = new Vector2(-Layers.paddings[title + "_" + id][1], -Layers.paddings[title + "_" + id][2]);

                images.AddLast(image);
                imagesLinks.Add(id, image);
            }
            else
            {
                OnRemove(oldId);
            }
        }
        else
        {
            OnAdd(id);
        }
    }

    /// <summary>
    /// Does nothing if no image is linked to id.
    /// </summary>
    public void RemoveImageForPart(int id)
    {
        if (imagesLinks.ContainsKey(id))
        {
            var image = imagesLinks[id];

            images.Remove(image);
            imagesLinks.Remove(id);

            GameObject.Destroy(image.gameObject);
        }
    }

    /// <summary>
    /// Creates an image only when the sprite exists; SetPart records num either way. Linking a num
    /// that is already linked throws, because Dictionary.Add rejects duplicate keys.
    /// </summary>
    public void AddImageForPart(int num)
    {
        var sprite = LoadSprite(num);
        if (sprite != null)
        {
            var image = GameObject.Instantiate(imagePrefab);
            image.name = title;
            image.color = color;
            image.rectTransform.SetParent(container.transform, false);
            image.rectTransform.localScale = new Vector3(1f, 1f, 1f);
            image.rectTransform.offsetMin = new Vector2(0f, 0f);
            image.rectTransform.offsetMax = new Vector2(0f, 0f);
            image.sprite = sprite;
            images.AddLast(image);
            imagesLinks.Add(num, image);

            image.enabled = true;
            image.SetNativeSize();
            image.rectTransform.anchoredPosition = new Vector2(-Layers.paddings[title + "_" + num][1], -Layers.paddings[title + "_" + num][2]);
        }
    }

    /// <summary>
    /// A non-nullable layer is always visible. A nullable one is visible if any child is visible,
    /// or if it is a leaf holding an image; otherwise it falls back to the visible flag.
    /// </summary>
    public bool isVisible()
    {
        if (!nullable)
        {
            return true;
        }

        foreach (Layer child in childs)
        {
            if (child.isVisible())
            {
                return true;
            }
        }

        if (childs.Count <= 0 && images.Count > 0)
        {
            return true;
        }

        return visible;
    }

    void UpdateVisible()
    {

    }

    public void ChangeVisible()
    {
        visible = !visible;

        UpdateVisible();
    }

    public void ChangeVisible(bool _visible)
    {
        visible = _visible;

        UpdateVisible();
    }

    public void setMultiselect(bool b)
    {
        multiselect = b;
    }

    public void SetTitle(string s)
    {
        title = s;
    }

    public string GetTitle()
    {
        return title;
    }

    public override string ToString()
    {

        return title + " (" + Size() + ")";
    }

    public void SetTag(string s)
    {
        tag = s;
    }

    public string GetTag()
    {
        return tag;
    }

    public void SetZ(int i)
    {
        z = i;
    }

    public int GetZ()
    {
        return z;
    }

    /// <summary>
    /// Walks the whole tree. Only layers whose tag matches store c and recolour their images, but
    /// every child is visited.
    /// </summary>
    public void SetColor(string _tag, Color c)
    {
        if (_tag == tag)
        {
            color = c;
            SetColor(c);
        }

        foreach (Layer child in childs)
        {
            child.SetColor(_tag, c);
        }
    }

    public Image GetImage()
    {
        if (images.Count > 0)
        {
            return images.First.Value;
        }
        return null;
    }

    public LinkedList<Image> GetImages()
    {
        return images;
    }

    /// <summary>
    /// Applies the stored color field, not c, so callers set color first, as SetColor(tag, c) does.
    /// </summary>
    public void SetColor(Color c)
    {
        foreach(var image in images)
        {
            image.color = color;
        }
    }

    public Color GetColor()
    {
        return this.color;
    }

    public void setNullable(bool n)
    {
        nullable = n;
    }

    public bool isNullable()
    {
        return nullable;
    }

    public bool isMultiselect()
    {
        return multiselect;
    }

    public bool isColorize()
    {
        return colorize;
    }

    public bool isColorizeManager()
    {
        return colorizeManager;
    }

    public void AddChild(Layer child)
    {
        childs.Add(child);
    }

    public int GetChildsCount()
    {
        return childs.Count;
    }

    public Layer GetChild(int i)
    {
        return childs[i];
    }

    public List<Layer> GetChilds()
    {
        return childs;
    }

    public void AddPart()
    {
        partsNum++;
    }

    public int Size()
    {
        return partsNum;
    }

    /// <summary>
    /// A nullable layer toggles: a selected num is removed. An unselected num is added in
    /// multiselect mode while fewer than 4 are selected, and otherwise replaces the single
    /// selection. A non-nullable layer only adds or replaces. Negative numbers are never stored.
    /// Example: a nullable single-select layer holding [2] gets SetPart(5), which calls OnSet(2, 5)
    /// and leaves [5]; a second SetPart(5) empties the list.
    /// </summary>
    public void SetPart(int num)
    {
        if (nullable)
        {
            if (currentParts.Contains(num))
            {
                currentParts.Remove(num);
                OnRemove(num);
            }
            else
            {
                if (multiselect)
                {
                    if (currentParts.Count < 4)
                    {
                        if (num >= 0)
                        {
                            currentParts.Add(num);
                            OnAdd(num);
                        }
                    }
                }
                else if (num >= 0)
                {
                    if (currentParts.Count == 0)
                    {
                        OnAdd(num);
                    }
                    else
                    {
                        // OnSet runs before the list is cleared because it needs the old id.
                        OnSet(currentParts[0], num);
                        currentParts.Clear();
                    }

                    currentParts.Add(num);
                }
            }
        }
        else 
        {
            if (num >= 0)
            {
                if (currentParts.Count == 0)
                {
                    OnAdd(num);
                }
                else
                {
                    OnSet(currentParts[0], num);
                    currentParts.Clear();
                }

                currentParts.Add(num);
            }
        }
    }

    /// <summary>
    /// A parent calls child.SetPart, so each child applies its own toggle rules to the number. The
    /// same is true in OnSet and OnRemove.
    /// </summary>
    void OnAdd(int num)
    {
        if (childs.Count <= 0)
        {
            AddImageForPart(num);
        }
        else
        {
            foreach (Layer child in childs)
            {
                child.SetPart(num);
            }
        }
    }

    void OnSet(int oldId, int num)
    {
        if (childs.Count <= 0)
        {
            SetImageForPart(oldId, num);
        }
        else
        {
            foreach (Layer child in childs)
            {
                child.SetPart(num);
            }
        }
    }

    /// <summary>
    /// For a parent, removal works only because the child also has num selected, so SetPart toggles
    /// it off.
    /// </summary>
    void OnRemove(int num)
    {
        if (childs.Count <= 0)
        {
            RemoveImageForPart(num);
        }
        else
        {
            foreach (Layer child in childs)
            {
                child.SetPart(num);
            }
        }
    }

    /// <summary>
    /// Returns a copy, so changing the array leaves the selection as it is.
    /// </summary>
    public int[] GetCurrentParts()
    {
        return currentParts.ToArray();
    }

    /// <summary>
    /// Returns null when no such resource exists.
    /// </summary>
    public Sprite LoadSprite(int num)
    {
        var path = "images/" + title + "_" + num;
        return Resources.Load(path, typeof(Sprite)) as Sprite;
    }

    public void SetUnlockedImagesCount(int count)
    {
        unlockedImagesCount = count;
    }

    public void SetImagesCount(int count)
    {
        imagesCount = count;
    }

    /// <summary>
    /// Stores imagesCount under "unlocks-" plus the title; unlockedImagesCount is not read here.
    /// </summary>
    public void UnlockAll()
    {
        PlayerPrefs.SetInt("unlocks-" + title, imagesCount);
    }

    /// <summary>
    /// A non-nullable layer selects part 0, replacing its current part. A nullable layer forgets
    /// its selection and, as a leaf, destroys all its images. Every layer then goes back to white.
    /// </summary>
    public void Reset()
    {
        if (!isNullable())
        {
            SetPart(0);
        }
        else
        {
            currentParts.Clear();
        }

        if (childs.Count <= 0)
        {
            if (isNullable())
            {
                imagesLinks.Clear();
                foreach (var image in images)
                {
                    GameObject.Destroy(image.gameObject);
                }

                images.Clear();
            }
        }
        else
        {
            foreach (var child in childs)
            {
                child.Reset();
            }
        }

        SetColor(tag, Color.white);
    }

    /// <summary>
    /// SetPart(-1) changes nothing in either branch, because negative numbers are never added. A
    /// non-nullable layer therefore keeps its part and images, and only nullable leaves lose
    /// theirs.
    /// </summary>
    public void Clear()
    {
        if (!isNullable())
        {
            SetPart(-1);
        }
        else
        {
            currentParts.Clear();
            SetPart(-1);
        }

        if (childs.Count <= 0)
        {
            if (isNullable())
            {
                imagesLinks.Clear();
                foreach (var image in images)
                {
                    GameObject.Destroy(image.gameObject);
                }

                images.Clear();
            }
        }
        else
        {
            foreach (var child in childs)
            {
                child.Clear();
            }
        }

        SetColor(tag, Color.white);
    }

    public bool IsSelected(int num)
    {
        return currentParts.Contains(num);
    }

    /// <summary>
    /// Gives how many parts are selected, not which ones.
    /// </summary>
    public int CurrentSelected()
    {
        return currentParts.Count;
    }
}
