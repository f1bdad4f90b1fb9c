/*
 * Random colour: each channel below 0.3, alpha 0.5 to 0.8.
 */
using UnityEngine;
public static class Utility {
	public static Color RandomDarkTransColor() {
		return new Color(Random.Range(0f, .3f), Random.Range(0f, .3f), Random.Range(0f, .3f), Random.Range(.5f, .8f));
	}
}
