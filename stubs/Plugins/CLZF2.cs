// Stand-in for CLZF2 (the LZF compression helper): a real LZF codec written from the format. A stream is a run of
// chunks: a control byte below 32 is followed by control + 1 literal bytes; otherwise it is a back reference:
// length = (control >> 5) + 2 (a 7 there takes one more byte added to it), offset = ((control & 31) << 8 | next
// byte) + 1 back into the output.
using System;
using System.Collections.Generic;

public static class CLZF2
{
    private const int HashLog = 14, MaxLiteral = 32, MaxOffset = 1 << 13, MaxMatch = (7 + 255) + 2;

    public static byte[] Compress(byte[] inputBytes)
    {
        if (inputBytes == null) throw new ArgumentNullException(nameof(inputBytes));
        byte[] input = inputBytes;
        int n = input.Length, ip = 0, literals = 0;
        var output = new List<byte>(n + n / MaxLiteral + 8);
        var table = new int[1 << HashLog];
        Array.Fill(table, -1);

        void FlushLiterals()
        {
            if (literals == 0) return;
            output.Add((byte)(literals - 1));
            for (int k = ip - literals; k < ip; k++) output.Add(input[k]);
            literals = 0;
        }

        while (ip < n)
        {
            if (ip + 2 < n)
            {
                int h = (int)((uint)((input[ip] << 16) | (input[ip + 1] << 8) | input[ip + 2]) * 2654435761u >> (32 - HashLog));
                int r = table[h];
                table[h] = ip;
                int offset = ip - r - 1;
                if (r >= 0 && offset < MaxOffset && input[r] == input[ip] && input[r + 1] == input[ip + 1] && input[r + 2] == input[ip + 2])
                {
                    int max = Math.Min(MaxMatch, n - ip), len = 3;
                    while (len < max && input[r + len] == input[ip + len]) len++;
                    FlushLiterals();
                    int code = len - 2;
                    if (code < 7)
                    {
                        output.Add((byte)((code << 5) | (offset >> 8)));
                    }
                    else
                    {
                        output.Add((byte)((7 << 5) | (offset >> 8)));
                        output.Add((byte)(code - 7));
                    }
                    output.Add((byte)offset);
                    ip += len;
                    continue;
                }
            }
            ip++;
            if (++literals == MaxLiteral) FlushLiterals();
        }
        FlushLiterals();
        return output.ToArray();
    }

    public static byte[] Decompress(byte[] inputBytes)
    {
        if (inputBytes == null) throw new ArgumentNullException(nameof(inputBytes));
        byte[] input = inputBytes;
        var output = new List<byte>(input.Length * 2);
        int ip = 0;
        while (ip < input.Length)
        {
            int control = input[ip++];
            if (control < 32)
            {
                int count = control + 1;
                if (ip + count > input.Length) throw new FormatException("LZF data is truncated.");
                for (int k = 0; k < count; k++) output.Add(input[ip++]);
                continue;
            }
            int len = control >> 5;
            if (len == 7)
            {
                if (ip >= input.Length) throw new FormatException("LZF data is truncated.");
                len += input[ip++];
            }
            if (ip >= input.Length) throw new FormatException("LZF data is truncated.");
            int start = output.Count - (((control & 31) << 8) | input[ip++]) - 1;
            if (start < 0) throw new FormatException("LZF back reference points before the start of the data.");
            for (int k = 0; k < len + 2; k++) output.Add(output[start + k]);
        }
        return output.ToArray();
    }
}
