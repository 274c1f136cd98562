/*
 * Popup game in which every child Button of cellsParent is a cell to find. Tapping one plays the
 * particle at its position and hides the cell. Hiding the last one raises OnFindBloodGameDone.
 * StartGame and StopGame switch whether the cells respond to taps.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class FindBloodGame : BasePopUp
{
	[Space]
	public ParticleSystem particle;
	public Transform cellsParent;
	public Button exitButton;
	public event Action OnFindBloodGameDone, OnFindBloodGameExit;
	private int _leftCount;

	void Awake()
	{
		// The count starts at cellsParent's child count: with 5 cells, the fifth tap brings it to
		// 0 and raises the done event.
		_leftCount = cellsParent.childCount;
		foreach (Button cell in cellsParent.GetComponentsInChildren<Button>())
			cell.onClick.AddListener(() => OnCellClick(cell));
		exitButton.onClick.AddListener(() => OnFindBloodGameExit?.Invoke());
	}

	private void OnCellClick(Button cell)
	{
		particle.transform.position = cell.transform.position;
		particle.Play();
		cell.gameObject.SetActive(false);
		if (--_leftCount == 0)
			OnFindBloodGameDone?.Invoke();
	}

	public void StartGame() { SetCellsTouch(true); }

	public void StopGame() { SetCellsTouch(false); }

	private void SetCellsTouch(bool enable)
	{
		// Inactive cells are not found, so only cells still showing are switched.
		foreach (Button cell in cellsParent.GetComponentsInChildren<Button>())
			cell.enabled = enable;
	}

	protected override void OnUnlockContents() { }
}
