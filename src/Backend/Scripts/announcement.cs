/*
 * An announcement's text and colour kept together as plain data.
 */
using UnityEngine;
public class announcement {
	public string ancString;
	public Color ancColor;
}
