/*
 * Tests SeriaCollection, which splits series names on backslashes and their numbers on ":", shows
 * them joined by " / ", and sets digit only when there is a single series.
 */
using Base;
using Xunit;

namespace Tests.Base;

public class SeriaCollectionTests
{
    [Fact]
    public void SeveralSeriesKeepTheirNamesAndNumbersInOrder()
    {
        var serias = new SeriaCollection(@"Alpha\Beta");
        serias.parseNumber("1:2");

        Assert.Equal(new[] { "Alpha", "Beta" }, serias.GetSeriaList());
        Assert.Equal("Alpha / Beta", serias.Line);
        Assert.Equal("1 / 2", serias.numbers);
        // With two series, digit stays -1.
        Assert.Equal(-1, serias.digit);
    }

    [Fact]
    public void OneSeriesTakesItsNumberAsDigitAndTheSameNameTheSameId()
    {
        var one = new SeriaCollection("Gamma");
        one.parseNumber("7:");

        Assert.Equal("Gamma", one.Line);
        Assert.Equal(7, one.digit);
        // Two collections built from the same name give equal ids.
        Assert.Equal(one.names[0], new SeriaCollection("Gamma").names[0]);
    }

    [Fact]
    public void ZeroNumbersMeanNoNumber()
    {
        var serias = new SeriaCollection(@"A\B");
        serias.parseNumber("0:0");
        // When every number is zero, numbers is null; a single zero is dropped, so "0:5" gives "/
        // 5".
        Assert.Null(serias.numbers);

        serias.parseNumber("0:5");
        Assert.Equal("/ 5", serias.numbers);
    }
}
