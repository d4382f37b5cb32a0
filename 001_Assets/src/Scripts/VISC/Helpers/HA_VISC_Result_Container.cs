/*
 * Keeps every result made through CreateAndAppendResult in creation order. SaveAlleUnsaved, run as
 * a coroutine, saves each result that needs saving for the chosen user's patient. It saves the
 * result's parameters first when they need saving, and each save hands back its ID through that
 * object's SetIDAfterSave.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Collections;
using LitJson;
using UnityEngine.SceneManagement;
using UnityEngine.Events;
using UnityEngine.UI;
using ChangeTracked;


using ObdaRo;

using UnityEngine.Networking;

public class HA_VISC_Result_Container
{
	private List<HA_VISC_Result> Results = null;
	public HA_VISC_Result_Container()
	{
		Results = new List<HA_VISC_Result>();
	}

	/// <summary>
	/// create a new result and fills it with essential data needed in all screenings
	/// </summary>
	public HA_VISC_Result CreateAndAppendResult(HA_Patient aPatient, HA_VISC_Param param, VISCConst.VISCScreenings aSelectedScreening)
	{
		var result = new HA_VISC_Result(aPatient, param, aSelectedScreening);
		Results.Add(result);
		return result;
	}

	public IEnumerator SaveAlleUnsaved()
	{
		var pat = UserDataSaver.instance.choosenUser.patient;
		int cnt = Results.Count;
		for (int i = 0; i < cnt; i++)
		{
			HA_VISC_Result result = Results[i];
			if (result.NeedsSaving())
			{
				var param = result.GetParam();
				if (param.NeedsSaving())
				{
					yield return VISC.SaveParam(param, param.SetIDAfterSave);
				}
				yield return VISC.SaveResult(result, pat, result.SetIDAfterSave);
			}
		}

	}





}
