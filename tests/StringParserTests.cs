/*
 * Tests StringParser: paging long text at line breaks or at a given separator, whole-word search
 * and replace, a cursor that moves between markers, and entity decoding.
 */
using System;
using WebUtils;
using Xunit;

public class StringParserTests
{
    [Fact]
    public void GetPagedText_CutsAfterTheLastLineBreakThatFits()
    {
        string text = "aaa\nbbb\nccc";
        int stop;
        // The first six characters are "aaa\nbb", so the cut falls after the line break and stop
        // becomes 4, where the next call starts.
        Assert.Equal("aaa\n", StringParser.GetPagedText(text, 6, 0, out stop));
        Assert.Equal("bbb\n", StringParser.GetPagedText(text, 6, stop, out stop));
        Assert.Equal("ccc", StringParser.GetPagedText(text, 6, stop, out stop));
        Assert.Equal(text.Length, stop);
        // A start already at the text's end gives null rather than an empty piece.
        Assert.Null(StringParser.GetPagedText(text, 6, stop, out stop));
    }

    [Fact]
    public void GetPagedText_HardCutsTextWithoutLineBreaks()
    {
        int stop;
        Assert.Equal("abcd", StringParser.GetPagedText("abcdefghij", 4, 0, out stop));
        Assert.Equal(4, stop);
        Assert.Equal("efgh", StringParser.GetPagedText("abcdefghij", 4, stop, out stop));
        // The last argument names the separator to cut after. With none in reach, the cut is hard
        // at four characters.
        Assert.Equal("abcd", StringParser.GetPagedText("abcdefghij", 4, 0, out stop, ";"));
        Assert.Equal(4, stop);
        // A line break only at the piece's start is no place to cut.
        Assert.Equal("\nabc", StringParser.GetPagedText("\nabcdefgh", 4, 0, out stop));
        Assert.Equal(4, stop);
        // Within "a;b;c" the cut falls after the last semicolon.
        Assert.Equal("a;b;", StringParser.GetPagedText("a;b;cdef", 5, 0, out stop, ";"));
    }

    [Fact]
    public void ChangeExpression_ReplacesWholeWordsOnlyAndKeepsTheirCase()
    {
        string text = "Bookmark BOOK book";
        Assert.True(StringParser.ChangeExpression(ref text, "book", "volume", StringComparison.OrdinalIgnoreCase));
        // "Bookmark" holds book only inside a word and stays as it is, while BOOK turns into
        // VOLUME in its own capitals.
        Assert.Equal("Bookmark VOLUME volume", text);

        text = "bookmark";
        Assert.False(StringParser.ChangeExpression(ref text, "book", "volume", StringComparison.Ordinal));
        Assert.Equal("bookmark", text);
    }

    [Fact]
    public void InExpression_MatchesWholeWords()
    {
        Assert.False(StringParser.InExpression("a bookmark", "book", StringComparison.Ordinal));
        // Quotes count as word boundaries.
        Assert.True(StringParser.InExpression("a bookmark \"book\"", "book", StringComparison.Ordinal));
    }

    [Fact]
    public void ParseCursor_ExtractsBetweenMarkers()
    {
        StringParser sp = new StringParser("key=value;next=2");
        string value = null;
        Assert.True(sp.skipToEndOf("="));
        Assert.True(sp.extractTo(";", ref value));
        Assert.Equal("value", value);
        // No "#" lies after the cursor, so this returns false.
        Assert.False(sp.extractTo("#", ref value));
        Assert.Equal("b", StringParser.ExtractDelimitedString("[", "]", "a [ b ] c"));
        // Missing delimiters raise a plain Exception, and Assert.Throws requires exactly that
        // type.
        Assert.Throws<Exception>(() => StringParser.ExtractDelimitedString("<", ">", "a [ b ] c"));
    }

    [Fact]
    public void PreserveFormat_DecodesEntitiesAndTrimsOnlyWithoutFormat()
    {
        Assert.Equal("Tom & Jerry", StringParser.PreserveFormat("  Tom &amp; Jerry ", null));
        Assert.Equal(" \"x\" ", StringParser.PreserveFormat(" &quot;x&quot; ", "srt"));
    }
}
