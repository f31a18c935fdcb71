using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Each object's name is its localisation key; the text goes to the object's own Text and TextMesh or,
/// if it has neither, to the first Text among its children.
/// </summary>
public class LocalizationUI : MonoBehaviour {

	public GameObject[] goArray;

	// Use this for initialization
	void Start () {
		foreach (GameObject go in goArray)
        {
			if (go != null)
            {
				if (go.GetComponent<Text>()!=null)
                {
					go.GetComponent<Text>().text = Local.getInstance().getText(go.name);
                }
                else if (go.GetComponent<TextMesh>() == null)
                {
					go.GetComponentInChildren<Text>().text = Local.getInstance().getText(go.name);

				}
				if (go.GetComponent<TextMesh>() != null)
				{
					go.GetComponent<TextMesh>().text = Local.getInstance().getText(go.name);
				}
				else
				{
					go.GetComponentInChildren<Text>().text = Local.getInstance().getText(go.name);

				}
			}

        }
    }

	public void generateKeys()
    {
		Local.getInstance().generateKeys();
	}

}
