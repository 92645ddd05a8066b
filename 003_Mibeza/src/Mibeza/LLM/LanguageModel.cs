/*
 * Parameter payloads for LLM prompts, one struct per prompt shape, each made only of string
 * fields. Field names mix snake_case (candidate_answer, answer_1) and camelCase (jobRole,
 * sectionsToCheck). Name-based serializers such as Newtonsoft keep these spellings as JSON keys,
 * so renaming a field changes the key produced.
 */
using System;
using Assets.App.Scripts.LLM;
using Mibeza.Avatars;
using Newtonsoft.Json;
using UnityEngine;

namespace Mibeza.LLM
{
	[Serializable]
	public struct LLMParametersInterviewQuestionsAnswer
	{
		public string hints;
		public string candidate_answer;
		public string guidance;
		public string interview_question;
	}

	[Serializable]
	public struct LLMParametersTranscriptQuestion
	{
		public string transcript;
		public string question;
	}

	[Serializable]
	public struct LLMParametersTranscript
	{
		public string transcript;
	}

	[Serializable]
	public struct LLMParametersKeywords 
	{
		public string keywords;
	}

	[Serializable]
	public struct LLMParametersCheckback 
	{
		public string transcript;
		public string sectionsToCheck;
	}

	[Serializable]
	public struct LLMParametersFourAnswers
	{
		public string answer_1;
		public string answer_2;
		public string answer_3;
		public string answer_4;
	}

	[Serializable]
	public struct LLMParametersInterviewQuestion
	{
		public string jobRole;
		public string questionCategory;
		public string interviewQuestion;
	}		
}
