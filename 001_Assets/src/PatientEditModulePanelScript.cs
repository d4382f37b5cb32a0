/*
 * Builds one training-module row for a patient editor and moves it between an accessible and an
 * inaccessible container on each click. The row's current parent decides which arrow shows and
 * which callback fires, so moving the row and telling the caller stay in step.
 */
using System;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class PatientEditModulePanelScript : MonoBehaviour{

	TextParser TP { get { return TextParser.Instance; } }

	[SerializeField] GameObject leftArrowImage = default;
	[SerializeField] GameObject rightArrowImage = default;

	[SerializeField] Image moduleIconImage = default;
	[SerializeField] TMP_Text moduleNameText = default;
	[SerializeField] Button modulePanelButton = default;


	/// <summary>
	/// The panel should already sit under one of the two containers, because both arrows are set by
	/// comparing its parent with them.
	/// </summary>
	public void InitializeModulePanel(GlobalConst.HA_TrainModule aTrainModule, Transform accessibleModules, Transform inaccessibleModules,
	                                  Action<GlobalConst.HA_TrainModule> OnAddToInaccessible, Action<GlobalConst.HA_TrainModule> OnRemoveFromInaccessible){

		string trainModuleString = aTrainModule.ToString();

		name = trainModuleString;
		modulePanelButton.name = trainModuleString;


		if(moduleIconImage != null){
			moduleIconImage.sprite = GlobalConst.GetModuleSprite(aTrainModule);
		}

		if(moduleNameText != null){
			// The row shows two localized strings, keyed as the module name plus " Module Long"
			// and " Module Short", with the second one drawn smaller.
			moduleNameText.text = string.Format("{0}\n<size=30>{1}</size>", TP.GetValue(trainModuleString + " Module Long", -1), TP.GetValue(trainModuleString + " Module Short", -1));
		}

		leftArrowImage.SetActive(transform.parent == inaccessibleModules);
		rightArrowImage.SetActive(transform.parent == accessibleModules);
		if(modulePanelButton != null){
			// Clearing listeners first means that calling this again doesn't stack handlers, so a
			// click moves the row only once.
			modulePanelButton.onClick.RemoveAllListeners();
			modulePanelButton.onClick.AddListener(delegate{
				// The parent is read at click time, so the same handler toggles the row back and
				// forth.
				if(transform.parent == accessibleModules){

					// if last child just return. Everyone must have atleast 1 module in their accessible.
					if(transform.parent.childCount <= 1) return;

					transform.parent = inaccessibleModules;
					OnAddToInaccessible(aTrainModule);
					leftArrowImage.SetActive(true);
					rightArrowImage.SetActive(false);
				}
				else{
					transform.parent = accessibleModules;
					OnRemoveFromInaccessible(aTrainModule);
					leftArrowImage.SetActive(false);
					rightArrowImage.SetActive(true);
				}
			});
		}
	}




}
