using System;
using System.Globalization;
using UnityEngine;

namespace Script.LDrawFiles
{
    /// <summary>
    /// Reads the fields of one model file line in place, without splitting it into strings. Each
    /// method starts at an index, skips separators, and returns the index just past what it read.
    /// </summary>
    public static class LDrawLineParsingTool
    {
        /// <summary>
        /// Skips the line type and returns the color field, e.g. "16" for "1 16 0 0 0 ...".
        /// </summary>
        public static ReadOnlySpan<char> ParseLDrawColor(ReadOnlySpan<char> line, out int lastIndex, char separator = ' ')
        {
            ReadToken(line, 0, out lastIndex, separator);
            return ReadToken(line, lastIndex, out lastIndex, separator);
        }

        public static float ParseFloat(ReadOnlySpan<char> line, int startIndex, out int lastIndex, char separator = ' ', float precision = float.NaN)
        {
            var token = ReadToken(line, startIndex, out lastIndex, separator);
            if (!float.TryParse(token, NumberStyles.Float, CultureInfo.InvariantCulture, out float value))
                value = float.NaN;
            return float.IsNaN(precision) || float.IsNaN(value) ? value : Mathf.Round(value / precision) * precision;
        }

        public static void ParseVector2(ReadOnlySpan<char> line, int startIndex, out int lastIndex, out Vector2 vector, char separator = ' ', float precision = float.NaN)
        {
            float x = ParseFloat(line, startIndex, out lastIndex, separator, precision);
            float y = ParseFloat(line, lastIndex, out lastIndex, separator, precision);
            vector = new Vector2(x, y);
        }

        public static void ParseVector3(ReadOnlySpan<char> line, int startIndex, out int lastIndex, out Vector3 vector, char separator = ' ', float precision = float.NaN)
        {
            float x = ParseFloat(line, startIndex, out lastIndex, separator, precision);
            float y = ParseFloat(line, lastIndex, out lastIndex, separator, precision);
            float z = ParseFloat(line, lastIndex, out lastIndex, separator, precision);
            vector = new Vector3(x, y, z);
        }

        /// <summary>
        /// Reads "x y z a b c d e f g h i" of a part line into a matrix in the studio's space: the
        /// file's z axis is flipped, so the entries that mix z with another axis change sign.
        /// </summary>
        public static void ParseMatrix4x4ForLDrawPart(ReadOnlySpan<char> line, int startIndex, out int lastIndex, out Matrix4x4 matrix)
        {
            var v = new float[12];
            lastIndex = startIndex;
            for (int i = 0; i < 12; i++)
                v[i] = ParseFloat(line, lastIndex, out lastIndex);
            matrix = Matrix4x4.identity;
            matrix.m03 = v[0]; matrix.m13 = v[1]; matrix.m23 = -v[2];
            matrix.m00 = v[3]; matrix.m01 = v[4]; matrix.m02 = -v[5];
            matrix.m10 = v[6]; matrix.m11 = v[7]; matrix.m12 = -v[8];
            matrix.m20 = -v[9]; matrix.m21 = -v[10]; matrix.m22 = v[11];
        }

        private static ReadOnlySpan<char> ReadToken(ReadOnlySpan<char> line, int startIndex, out int lastIndex, char separator)
        {
            int start = startIndex;
            while (start < line.Length && (line[start] == separator || char.IsWhiteSpace(line[start])))
                start++;
            int end = start;
            while (end < line.Length && line[end] != separator && !char.IsWhiteSpace(line[end]))
                end++;
            lastIndex = end;
            return line.Slice(start, end - start);
        }
    }
}
