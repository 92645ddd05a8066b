/*
 * Checks how PDAManager files journal articles. Each trigger adds an article under the section of
 * its category, with sections kept in the order they first appear. An article ID already filed is
 * not filed again under another category. The journal is static, so the test clears it before and
 * after.
 */
using System.Linq;
using Mibeza;
using Mibeza.Utility;
using UnityEngine;
using Xunit;

public class JournalTests
{
    static void Add(string key, string category, bool removeFocus = false)
    {
        PDAManager.AddJournalArticle(new JournalBank.JournalTrigger(key, new LocalisationID(key), category, true, removeFocus));
    }

    [Fact]
    public void ArticlesAreFiledOnceUnderTheirCategoryUntilCleared()
    {
        EngineLoop.Reset();
        UnityEngine.Debug.writer = System.IO.TextWriter.Null;
        // Clears articles left by any earlier test in the same process.
        PDAManager.ClearJournal();

        Add("journal/intro", "1");
        Add("journal/tips", "2", removeFocus: true);
        Add("journal/more", "1");
        // The key is already filed under "1", so this re-add must not add it to section "1" again.
        Add("journal/intro", "2");

        Assert.Equal(new[] { "1", "2" }, PDAManager.journalSections.Select(s => s.sectionLocalisatonId));
        Assert.Equal(new[] { "journal/intro", "journal/more" }, PDAManager.journalSections[0].articles.Select(a => a.id));
        // Section "1" has two unread articles. Section "2" shows none, since its only expected
        // article, tips, was added with removeFocus set.
        Assert.Equal(new[] { 2, 0 }, PDAManager.journalSections.Select(s => s.GetUnreadFeedCount()));

        PDAManager.ClearJournal();
        Assert.Empty(PDAManager.journalSections);
    }
}
