/*
 * Writes a throwaway dictionary folder and checks the lemmatizer's lookups; each dictionary line
 * is a tab-separated word, normal form, accusative and tag. A capitalized word still matches its
 * lowercase entry. A word missing from the dictionary comes back unchanged as both forms.
 */
using System.IO;
using Xunit;

public class LemmatizerTests
{
    static string Dicts()
    {
        var dir = Path.Combine(Path.GetTempPath(), "lemm-tests-" + System.Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(dir);
        File.WriteAllText(Path.Combine(dir, "rus.txt"), "таблицы\tтаблица\tтаблицу\tС\nвставить\tвставить\tвставить\tГ\n");
        File.WriteAllText(Path.Combine(dir, "eng.txt"), "tables\ttable\ttable\tN\n");
        return dir;
    }

    [Fact]
    public void EmbeddedLemmatizerGivesNormalFormAndAccusative()
    {
        var lemm = new LemmNetAnyCPU.Lemmatizer(Dicts());
        var rus = lemm.GetRusLemm("Таблицы");
        Assert.Equal("таблица", rus.NormalForm);
        Assert.Equal("таблицу", rus.Accusative);
        Assert.Equal("table", lemm.GetEngLemm("tables").NormalForm);
        var unknown = lemm.GetRusLemm("шрифт");
        Assert.Equal("шрифт", unknown.NormalForm);
        Assert.Equal("шрифт", unknown.Accusative);
    }
}
