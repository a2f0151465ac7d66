/*
 * Splits a command-line string into arguments with a small state machine. Each character goes to
 * the current state, which may extend the pending word or add a finished word to the shared
 * results list. It then returns the state for the next character. Spaces separate words, and
 * double quotes group text that contains spaces.
 */
namespace Ellavan.ALE.Infrastructure.API.Application
{
  using System.Collections.Generic;
  using System.Text;

  public class CommandLineSplitter
  {
    public static string[] GetArgs(string commandLine)
    {
      var results = new List<string>();

      ParserState placeAfterQuote = WhitespaceState.Instance;
      for (var i = 0; i < commandLine.Length; i++)
      {
        var c = commandLine[i];
        placeAfterQuote = placeAfterQuote.Next(c, results);
      }

      // A word still open at the end of input is added here. An unterminated quote lands here too,
      // because QuotedState derives from WordState: a "b c yields a and b c.
      var wordState = placeAfterQuote as WordState;
      if (wordState != null)
      {
        results.Add(wordState.MakeString());
      }

      return results.ToArray();
    }

    private sealed class WhitespaceState : ParserState
    {
      public static WhitespaceState Instance { get; } = new WhitespaceState();

      public override ParserState Next(char c, List<string> results)
      {
        switch (c)
        {
          case ' ':
            return this;
          case '"':
            return new QuotedState();
          default:
            // This character starts the new word, so it is forwarded instead of being dropped.
            return new WordState().Next(c, results);
        }
      }
    }

    private class WordState : ParserState
    {
      protected readonly StringBuilder Builder;

      public WordState()
      {
        this.Builder = new StringBuilder();
      }

      public override ParserState Next(char c, List<string> results)
      {
        switch (c)
        {
          case ' ':
            results.Add(this.Builder.ToString());
            return WhitespaceState.Instance;
          default:
            this.Builder.Append(c);
            return this;
        }
      }

      internal string MakeString()
      {
        return this.Builder.ToString();
      }
    }

    private sealed class QuotedState : WordState
    {
      public override ParserState Next(char c, List<string> results)
      {
        switch (c)
        {
          // A closing quote emits the collected text even when it is empty, so "" gives an empty
          // argument. A quote inside a bare word is kept as an ordinary character.
          case '"':
            results.Add(this.Builder.ToString());
            return WhitespaceState.Instance;
          default:
            this.Builder.Append(c);
            return this;
        }
      }
    }

    private abstract class ParserState
    {
      public abstract ParserState Next(char c, List<string> results);
    }
  }
}
