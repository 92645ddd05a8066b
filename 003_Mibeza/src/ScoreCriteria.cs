using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;

/// <summary>
/// Generic score criteria parameters
/// </summary>
public class ScoreCriteriaParameters
{

}

/// <summary>
/// Generic score evaulator, use this class as a base to implement specific analytics
/// </summary>
[System.Serializable]
public class ScoreCriteria
{
	public enum Status
	{
		Waiting,
		Failed,
		Completed
	}
	
	public enum GradeType
	{
		PayAttention,
		Good,
		Optimal,
		Unknown,
		None,
		Model
	}

	[Tooltip("ID used to refer to this in session analytics and also analytics panels")]
	public string id;

	[Tooltip("Type of check to do")]
	public ScoreCriteriaType type;

	[Tooltip("Any parameter data that the check needs, optional based on type")]
    [FormerlySerializedAs("paramData")] public string parameters;

	[Tooltip("enable this to use gradeParameter")]
	public bool useGradeParameter;

    [Tooltip("optional parameter that can be used by score criteria")]
	public GradeType gradeParameter;

	[Tooltip("Defines the thresholds in order to grade this score. Uses formula: resultValue < gradeThresholds[i]")]
	public float[] gradeThresholds;

	[Tooltip("List the grade types corresponding to the grade thresholds")]
	public List<GradeType> gradeTypesInOrder;

	[SerializeField]
	private bool useTestValueInEditor; // defaulted to false because this has never been meant for deployment, so it is unsupported
	
	public float testValue;

	[NonSerialized] public Status completionStatus;
	[NonSerialized] public float resultValue;
	[NonSerialized] public string resultString;

	/// <summary>
	/// Always false, so testValue and useTestValueInEditor have no effect through this property.
	/// </summary>
	public bool UseTestValue => false;
	public bool Completed => completionStatus == Status.Completed;
	/// <summary>
	/// Grade 0 counts as a fail here, so a completed result passes only when it reaches the second
	/// band or above.
	/// </summary>
	public bool Passed => Completed && CalculatedGrade > 0;

	/// <summary>
	/// Uses resultValue to work out the grade
	/// </summary>
	public int CalculatedGrade
	{
		get
		{
			// Thresholds must be ascending. With thresholds {10, 20} a result of 5 gives 0, 15
			// gives 1, 25 gives 2; a value equal to a threshold moves to the next band.
			// gradeTypesInOrder is expected to line up with these indices.
			for (int i = 0; i < gradeThresholds.Length; i++)
			{
				if (resultValue < gradeThresholds[i])
				{
					return i;
				}
			}

			// fail
			return gradeThresholds.Length;
		}
	}
}
