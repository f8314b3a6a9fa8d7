/*
 * Serializable key, storybook and ID naming an action area; Empty treats an empty key as no area.
 */
using UnityEngine;


[System.Serializable]
public class ActionAreaID
{
	[SerializeField]
	public string key;
	[SerializeField]
	public string storyBook;

	[SerializeField] string id;
	public string ID 
	{
		get { return id; }
		internal set { id = value; }
	}

	public bool Empty
	{
		get {
			return key.Length == 0;
		}
	}
}
