/*
 * Checks semantic scoring of a spoken answer. Keyword buckets are read from the scenario's
 * localisation, under the answer's ID, and cached while that localisation is loaded, so they still
 * score after it is unloaded. An expression over the bucket hit counts gives the score, and an
 * utterance that is too short scores zero with a note.
 */
using I2.Loc;
using Mibeza;
using UnityEngine;
using Xunit;

public class SemanticScoreTests
{
    private class Answer : IIdentifiable
    {
        public string ID => "q1";
    }

    [Fact]
    public void BucketsFromScenarioLocalisationScoreTheExpression()
    {
        EngineLoop.Reset();
        ConfigManager.Set("languageCode", "en");
        var asset = ScriptableObject.CreateInstance<LanguageSourceAsset>();
        asset.mSource.AddLanguage("English", "en");
        asset.mSource.AddTerm("q1/greeting").Languages[0] = "hello|hi, good morning";
        asset.mSource.AddTerm("q1/thanks").Languages[0] = "thank you";
        var scenario = ScriptableObject.CreateInstance<Scenario>();
        scenario.localisation = asset;
        var config = ScriptableObject.CreateInstance<AnalysisUIConfig>();
        config.keywordBuckets = new[] { "greeting", "thanks" };
        var answer = new Answer();

        Localisation.LoadLocalisationFromScenario(scenario);
        PerformanceAnalysisHelper.CacheBucketWords(answer, config);
        Localisation.UnloadLocalisationFromScenario(scenario);
        const string said = "Hi there, good morning to you all and thank you";

        // Worked: "hi" and "good morning" give greeting 2, and "thank you" makes gte(thanks,1)
        // equal 1, so the score is 2 + 1 = 3. With greeting at 2, lt(greeting,2) is 0, and 0 times
        // 5 stays 0.
        Assert.Equal(3f, PerformanceAnalysisHelper.CheckSemantic(said, answer, config, "greeting + gte(thanks,1)", out var note));
        Assert.Equal("SEMANTIC (3): greeting + gte(thanks,1)", note);
        Assert.Equal(0f, PerformanceAnalysisHelper.CheckSemantic(said, answer, config, "lt(greeting,2)*5", out _));
        Assert.Equal(0f, PerformanceAnalysisHelper.CheckSemantic("hi, thank you", answer, config, "greeting", out note));
        Assert.Equal("Insufficent words to analyse", note);
    }
}
