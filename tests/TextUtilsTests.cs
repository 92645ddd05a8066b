/*
 * Tests keyword counting against a bucket where commas and newlines separate phrases and bars
 * separate alternatives, each phrase reported by its first alternative.
 */
using Mibeza;
using Mibeza.Utility;
using Xunit;

public class TextUtilsTests
{
    [Fact]
    public void PhraseCountTakesEachSaidKeywordOnceInBucketOrder()
    {
        const string bucket = "Hello|Hi, thank you|thanks\nmuch appreciated";

        // Hi matches Hello's group, and thank you and THANKS share one group, counted once despite
        // case: 2.
        int count = PerformanceAnalysisHelper.CountKeywordMatchesOrAlternatives("THANKS. Hi there, thank you! Thanksgiving?", bucket, out string annotation);

        Assert.Equal(2, count);
        Assert.Equal("Hello,thank you", annotation);
        Assert.Equal(new[] { "Hello", "thank you", "much appreciated" }, TextUtils.RemoveAlternativesAndCleanup(bucket));
        // Punctuation between said words still matches.
        Assert.Equal(new[] { "much appreciated" }, "Much, appreciated.".GetKeywordMatchesOrAlternatives(bucket));
    }

    [Fact]
    public void NothingSaidOrNoBucketCountsNothing()
    {
        Assert.Equal(0, PerformanceAnalysisHelper.CountKeywordMatchesOrAlternatives(null, "um|uh", out string annotation));
        Assert.Equal("", annotation);
        Assert.Empty("um, so".GetKeywordMatchesOrAlternatives(""));
    }
}
