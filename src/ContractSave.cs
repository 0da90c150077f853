/*
 * Plain data holders for saving contract state: one record per contract, plus a shared
 * no-casualties flag.
 */
using UnityEngine;

public class ContractSaveData
{
	public ContractHandler.ContractTypes type; 
	public string val;
	public int counter;
	public int intVal;
	public bool isFinishedBefore;
	public bool isPossible;
	public bool isNumberIndicated;

	public ContractDescription.ContractDificulty difficulty;
}

public class ContractSave 
{
	public bool noCasualities;
	public ContractSaveData[] contracts;
}
