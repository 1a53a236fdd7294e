using System.Collections.Generic;
using System.Text;
using UnityEngine;
using UnityEngine.UI;

// Sets a Text's words. Unity's Text lays characters out left to right only, so for a right-to-left
// language each line is wrapped here first and then written in visual order: right-to-left script
// reversed, while runs of Latin letters and numbers keep their own order.
public static class RtlText
{
    public static void Apply(Text text, string value)
    {
        if (text == null)
        {
            return;
        }
        if (string.IsNullOrEmpty(value) || !GameLanguage.IsRightToLeft)
        {
            text.text = value;
            return;
        }

        var lines = new List<string>();
        foreach (string paragraph in value.Replace("\r", "").Split('\n'))
        {
            foreach (string line in Wrap(text, paragraph))
            {
                lines.Add(VisualOrder(line));
            }
        }
        text.text = string.Join("\n", lines);
    }

    // Wrapping has to happen in reading order, before the reversal, or the lines would come out
    // bottom first. Each word is measured in the Text itself.
    static List<string> Wrap(Text text, string paragraph)
    {
        var lines = new List<string>();
        float width = text.rectTransform.rect.width;
        if (text.horizontalOverflow != HorizontalWrapMode.Wrap || width <= 0f)
        {
            lines.Add(paragraph);
            return lines;
        }

        string line = "";
        foreach (string word in paragraph.Split(' '))
        {
            string candidate = line.Length == 0 ? word : line + " " + word;
            text.text = candidate;
            if (line.Length > 0 && text.preferredWidth > width)
            {
                lines.Add(line);
                line = word;
            }
            else
            {
                line = candidate;
            }
        }
        lines.Add(line);
        return lines;
    }

    static string VisualOrder(string line)
    {
        // Each character's direction: neutrals (spaces, punctuation) between two left-to-right
        // characters stay with them; every other neutral follows the right-to-left line.
        int count = line.Length;
        var leftToRight = new bool[count];
        int previousStrong = -1;
        for (int i = 0; i < count; i++)
        {
            if (IsLeftToRight(line[i]))
            {
                leftToRight[i] = true;
                if (previousStrong >= 0 && IsLeftToRight(line[previousStrong]))
                {
                    for (int j = previousStrong + 1; j < i; j++)
                    {
                        leftToRight[j] = true;
                    }
                }
                previousStrong = i;
            }
            else if (IsRightToLeft(line[i]))
            {
                previousStrong = i;
            }
        }

        // Reverse the line, then put each left-to-right run back the right way round.
        var result = new StringBuilder(count);
        int index = count - 1;
        while (index >= 0)
        {
            if (!leftToRight[index])
            {
                result.Append(Mirror(line[index]));
                index--;
                continue;
            }
            int end = index;
            while (index >= 0 && leftToRight[index])
            {
                index--;
            }
            result.Append(line, index + 1, end - index);
        }
        return result.ToString();
    }

    static bool IsRightToLeft(char c)
    {
        return (c >= '\u0590' && c <= '\u08FF') || (c >= '\uFB1D' && c <= '\uFDFF') || (c >= '\uFE70' && c <= '\uFEFF');
    }

    static bool IsLeftToRight(char c)
    {
        return char.IsLetterOrDigit(c) && !IsRightToLeft(c);
    }

    // Brackets read the other way round in right-to-left text.
    static char Mirror(char c)
    {
        switch (c)
        {
            case '(': return ')';
            case ')': return '(';
            case '[': return ']';
            case ']': return '[';
            case '{': return '}';
            case '}': return '{';
            case '<': return '>';
            case '>': return '<';
            default: return c;
        }
    }
}
