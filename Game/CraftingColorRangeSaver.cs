/*
 * Holds an inspector list of item objects together with a Save flag.
 */
using UnityEngine;

public class CraftingColorRangeSaver : MonoBehaviour
{
	public GameObject[] Items;

	public bool Save;
}
