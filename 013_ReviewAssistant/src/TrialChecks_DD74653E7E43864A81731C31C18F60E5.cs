using System;
using System.Collections.Generic;
using System.Reflection;
using System.Text;
using System.Threading;

internal sealed class TrialChecks_DD74653E7E43864A81731C31C18F60E5
{
	private delegate void Callback();

	private static bool isRunning;

	public TrialChecks_DD74653E7E43864A81731C31C18F60E5()
	{
	}

	private static void RunChecks()
	{
		try
		{
			Thread.Sleep(new Random().Next(300000, 600000));
			string text = Assembly.GetExecutingAssembly().Location;
			string text2 = GetAssemblyLocation(Decode18(-1666727895710187936L, 123, 6204, 86, -22944, -596075269, -7314986857878162460L, 1457083629, -1216698700, 1322242834));
			if (string.IsNullOrEmpty(text2))
			{
				return;
			}
			if (!VerifyAssembly(text) || !VerifyAssembly(text2) || !HasExpectedToken(Decode18(-1666727895710187936L, 123, 6204, 86, -22944, -596075269, -7314986857878162460L, 1457083629, -1216698700, 1322242834)))
			{
				EventWaitHandle eventWaitHandle = new ManualResetEvent(initialState: false);
				bool t = false;
				t = CheckAssembly(Decode18(-1666727895710187936L, 123, 6204, 86, -22944, -596075269, -7314986857878162460L, 1457083629, -1216698700, 1322242834));
				eventWaitHandle.Set();
				new Thread((ThreadStart)delegate
				{
					eventWaitHandle.WaitOne();
					if (!t)
					{
						Thread.Sleep(600000);
					}
					Terminate();
				})
				{
					Priority = ThreadPriority.BelowNormal,
					IsBackground = true
				}.Start();
			}
		}
		finally
		{
			isRunning = false;
		}
	}

	private static string Decode1(long seed, byte b1, short s1, byte b2, short s2, int i1)
	{
		List<byte> list = new List<byte>();
		list.Add((byte)((seed >> 32 ^ 0xC5) & 0xFF));
		list.Add((byte)((seed >> 40 ^ 0xAB) & 0xFF));
		list.Add(101);
		list.Add(0);
		list.Add((byte)((s2 >> 8 ^ 0x67) & 0xFF));
		list.Add((byte)((i1 >> 16 ^ 0xDC) & 0xFF));
		list.Add((byte)((seed >> 48 ^ 0xEB) & 0xFF));
		list.Add((byte)((s1 >> 8 ^ 0xB8) & 0xFF));
		list.Add(101);
		list.Add((byte)(b1 ^ 0x85));
		list.Add((byte)((i1 >> 24 ^ 0x1A) & 0xFF));
		list.Add((byte)((i1 >> 8 ^ 0xA5) & 0xFF));
		list.Add(51);
		list.Add((byte)((s1 ^ 0x56) & 0xFF));
		list.Add((byte)((seed >> 24 ^ 0x39) & 0xFF));
		list.Add(0);
		list.Add(46);
		list.Add((byte)((seed ^ 0xB7) & 0xFF));
		list.Add((byte)(b2 ^ 0x81));
		list.Add((byte)((seed >> 56 ^ 0x42) & 0xFF));
		list.Add(108);
		list.Add((byte)((i1 ^ 0x3C) & 0xFF));
		list.Add((byte)((s2 ^ 0xA6) & 0xFF));
		list.Add((byte)((seed >> 16 ^ 0x09) & 0xFF));
		list.Add((byte)(seed >> 8 ^ 0xE9));
		list.Add(0);
		return Encoding.Unicode.GetString(list.ToArray()).TrimEnd('\0');
	}

	private static string Decode2(long seed, byte b1, short s1, byte b2, short s2, int i1)
	{
		List<byte> list = new List<byte>();
		list.Add((byte)((seed >> 32 ^ 0xC5) & 0xFF));
		list.Add((byte)((seed >> 40 ^ 0xAB) & 0xFF));
		list.Add(115);
		list.Add(0);
		list.Add((byte)((s2 >> 8 ^ 0x67) & 0xFF));
		list.Add((byte)((i1 >> 16 ^ 0xDC) & 0xFF));
		list.Add((byte)((seed >> 48 ^ 0xEB) & 0xFF));
		list.Add((byte)((s1 >> 8 ^ 0xB8) & 0xFF));
		list.Add(114);
		list.Add((byte)(b1 ^ 0x85));
		list.Add((byte)((i1 >> 24 ^ 0x1A) & 0xFF));
		list.Add((byte)((i1 >> 8 ^ 0xA5) & 0xFF));
		list.Add(107);
		list.Add((byte)((s1 ^ 0x56) & 0xFF));
		list.Add((byte)((seed >> 24 ^ 0x39) & 0xFF));
		list.Add(0);
		list.Add(46);
		list.Add((byte)((seed ^ 0xB7) & 0xFF));
		list.Add((byte)(b2 ^ 0x81));
		list.Add((byte)((seed >> 56 ^ 0x42) & 0xFF));
		list.Add(108);
		list.Add((byte)((i1 ^ 0x3C) & 0xFF));
		list.Add((byte)((s2 ^ 0xA6) & 0xFF));
		list.Add((byte)((seed >> 16 ^ 0x09) & 0xFF));
		list.Add((byte)(seed >> 8 ^ 0xE9));
		list.Add(0);
		return Encoding.Unicode.GetString(list.ToArray()).TrimEnd('\0');
	}

	private static string Decode3(long seed, byte b1, short s1, byte b2, short s2, int i1, long seed2, int i2)
	{
		List<byte> list = new List<byte>();
		list.Add((byte)((seed2 ^ 0x8F) & 0xFF));
		list.Add(0);
		list.Add((byte)((s2 ^ 0x67) & 0xFF));
		list.Add((byte)((i2 >> 8 ^ 0xDC) & 0xFF));
		list.Add((byte)((i2 ^ 0xEB) & 0xFF));
		list.Add(0);
		list.Add((byte)((i1 >> 16 ^ 0x83) & 0xFF));
		list.Add((byte)(b2 ^ 0x85));
		list.Add(117);
		list.Add(0);
		list.Add((byte)((seed >> 8 ^ 0xD1) & 0xFF));
		list.Add((byte)((i1 >> 8 ^ 0x56) & 0xFF));
		list.Add((byte)((i1 ^ 0x39) & 0xFF));
		list.Add(0);
		list.Add((byte)((seed2 >> 40 ^ 0x3C) & 0xFF));
		list.Add((byte)((seed2 >> 32 ^ 0xB7) & 0xFF));
		list.Add((byte)((i2 >> 24 ^ 0x81) & 0xFF));
		list.Add((byte)((s1 >> 8 ^ 0x42) & 0xFF));
		list.Add(116);
		list.Add((byte)((seed2 >> 56 ^ 0x3C) & 0xFF));
		list.Add((byte)((s2 >> 8 ^ 0xA6) & 0xFF));
		list.Add(0);
		list.Add((byte)((seed2 >> 24 ^ 0xB4) & 0xFF));
		list.Add((byte)((seed >> 40 ^ 0x3E) & 0xFF));
		list.Add((byte)((seed >> 16 ^ 0x14) & 0xFF));
		list.Add(0);
		list.Add(99);
		list.Add((byte)((seed >> 24 ^ 0xED) & 0xFF));
		list.Add((byte)((seed ^ 0x8A) & 0xFF));
		list.Add(0);
		list.Add((byte)((seed >> 32 ^ 0x22) & 0xFF));
		list.Add((byte)((seed2 >> 16 ^ 0xEC) & 0xFF));
		list.Add((byte)((i1 >> 24 ^ 0x37) & 0xFF));
		list.Add(0);
		list.Add((byte)(seed >> 48 ^ 0xF2));
		list.Add((byte)(seed >> 56 ^ 0x51));
		list.Add((byte)(b1 ^ 0x53));
		list.Add((byte)(s1 ^ 0x51));
		list.Add((byte)(seed2 >> 8 ^ 0x81));
		list.Add((byte)(seed2 >> 48 ^ 0x81));
		list.Add((byte)(i2 >> 16 ^ 0x6C));
		list.Add(0);
		return Encoding.Unicode.GetString(list.ToArray()).TrimEnd('\0');
	}

	private static string Decode4(long seed, byte b1, short s1, byte b2, short s2, int i1, long seed2, int i2)
	{
		List<byte> list = new List<byte>();
		list.Add((byte)((s1 ^ 0x8F) & 0xFF));
		list.Add((byte)((seed2 ^ 0x91) & 0xFF));
		list.Add(101);
		list.Add((byte)((s2 >> 8 ^ 0xDC) & 0xFF));
		list.Add((byte)((i2 >> 8 ^ 0xEB) & 0xFF));
		list.Add((byte)((i2 ^ 0xB8) & 0xFF));
		list.Add(109);
		list.Add((byte)((i1 >> 24 ^ 0x85) & 0xFF));
		list.Add((byte)((s2 ^ 0x1A) & 0xFF));
		list.Add(0);
		list.Add(110);
		list.Add((byte)((seed >> 8 ^ 0x56) & 0xFF));
		list.Add((byte)((i1 >> 8 ^ 0x39) & 0xFF));
		list.Add((byte)((i1 ^ 0x78) & 0xFF));
		list.Add(116);
		list.Add((byte)((seed2 >> 40 ^ 0xB7) & 0xFF));
		list.Add((byte)((seed2 >> 32 ^ 0x81) & 0xFF));
		list.Add((byte)((i2 >> 24 ^ 0x42) & 0xFF));
		list.Add((byte)((s1 >> 8 ^ 0xD5) & 0xFF));
		list.Add(0);
		list.Add((byte)((seed2 >> 56 ^ 0xA6) & 0xFF));
		list.Add((byte)((i1 >> 16 ^ 0x09) & 0xFF));
		list.Add(111);
		list.Add((byte)((seed2 >> 24 ^ 0x3E) & 0xFF));
		list.Add((byte)((seed >> 40 ^ 0x14) & 0xFF));
		list.Add((byte)((seed >> 16 ^ 0x3E) & 0xFF));
		list.Add(101);
		list.Add(0);
		list.Add((byte)((seed >> 24 ^ 0x8A) & 0xFF));
		list.Add((byte)((seed ^ 0xB9) & 0xFF));
		list.Add(115);
		list.Add((byte)((seed >> 32 ^ 0xEC) & 0xFF));
		list.Add((byte)(seed >> 48 ^ 0x02));
		list.Add((byte)(seed >> 56 ^ 0x1F));
		list.Add((byte)(b1 ^ 0xBF));
		list.Add((byte)(b2 ^ 0x4A));
		list.Add((byte)(seed2 >> 8 ^ 0xA7));
		list.Add((byte)(seed2 >> 16 ^ 0x4B));
		list.Add((byte)(seed2 >> 48 ^ 0xA8));
		list.Add((byte)(i2 >> 16 ^ 0xEF));
		return Encoding.Unicode.GetString(list.ToArray()).TrimEnd('\0');
	}

	private static string Decode5(long seed, byte b1, short s1, byte b2, short s2, int i1, long seed2, int i2, int i3, int i4, short s3, long seed3, long seed4, int i5)
	{
		List<byte> list = new List<byte>();
		list.Add(83);
		list.Add((byte)((seed2 >> 8 ^ 0x85) & 0xFF));
		list.Add((byte)((seed >> 56 ^ 0x1A) & 0xFF));
		list.Add(0);
		list.Add(114);
		list.Add((byte)((seed >> 48 ^ 0x56) & 0xFF));
		list.Add((byte)((seed ^ 0x39) & 0xFF));
		list.Add(0);
		list.Add((byte)((seed >> 24 ^ 0x3C) & 0xFF));
		list.Add((byte)((seed3 >> 16 ^ 0xB7) & 0xFF));
		list.Add((byte)((i3 >> 16 ^ 0x81) & 0xFF));
		list.Add(0);
		list.Add((byte)((seed2 >> 16 ^ 0xD5) & 0xFF));
		list.Add(0);
		list.Add(97);
		list.Add((byte)((seed3 >> 8 ^ 0x09) & 0xFF));
		list.Add((byte)((seed2 >> 40 ^ 0xB4) & 0xFF));
		list.Add((byte)((i3 >> 8 ^ 0x3E) & 0xFF));
		list.Add((byte)((seed >> 8 ^ 0x14) & 0xFF));
		list.Add((byte)((seed4 >> 24 ^ 0x3E) & 0xFF));
		list.Add((byte)((i1 >> 16 ^ 0xF6) & 0xFF));
		list.Add((byte)((i1 ^ 0xED) & 0xFF));
		list.Add((byte)((i2 >> 8 ^ 0x8A) & 0xFF));
		list.Add((byte)((seed2 >> 24 ^ 0xB9) & 0xFF));
		list.Add((byte)((i4 >> 24 ^ 0x22) & 0xFF));
		list.Add((byte)((s3 ^ 0xEC) & 0xFF));
		list.Add((byte)((s2 >> 8 ^ 0x37) & 0xFF));
		list.Add((byte)((seed3 >> 40 ^ 0x54) & 0xFF));
		list.Add((byte)((s3 >> 8 ^ 0x05) & 0xFF));
		list.Add(0);
		list.Add(116);
		list.Add((byte)((s1 >> 8 ^ 0x12) & 0xFF));
		list.Add((byte)((seed3 >> 32 ^ 0x6E) & 0xFF));
		list.Add(0);
		list.Add((byte)((seed3 ^ 0xEA) & 0xFF));
		list.Add((byte)((i2 >> 16 ^ 0xA6) & 0xFF));
		list.Add(101);
		list.Add(0);
		list.Add((byte)((seed4 >> 8 ^ 0x5D) & 0xFF));
		list.Add(0);
		list.Add((byte)((seed4 >> 40 ^ 0x20) & 0xFF));
		list.Add(0);
		list.Add((byte)((seed2 ^ 0xE9) & 0xFF));
		list.Add((byte)((seed4 >> 16 ^ 0xBD) & 0xFF));
		list.Add((byte)((i5 >> 24 ^ 0x90) & 0xFF));
		list.Add((byte)((i2 >> 24 ^ 0x15) & 0xFF));
		list.Add(102);
		list.Add((byte)((i1 >> 24 ^ 0x88) & 0xFF));
		list.Add(105);
		list.Add(0);
		list.Add((byte)((seed3 >> 24 ^ 0xDC) & 0xFF));
		list.Add((byte)((seed2 >> 56 ^ 0x28) & 0xFF));
		list.Add((byte)((i5 >> 16 ^ 0xC8) & 0xFF));
		list.Add((byte)((seed3 >> 48 ^ 0xAC) & 0xFF));
		list.Add((byte)((i4 >> 16 ^ 0xC1) & 0xFF));
		list.Add(0);
		list.Add((byte)((seed4 >> 56 ^ 0xFA) & 0xFF));
		list.Add((byte)((i4 ^ 0x60) & 0xFF));
		list.Add(111);
		list.Add(0);
		list.Add((byte)(b1 ^ 0x1E));
		list.Add((byte)((seed4 ^ 0xE5) & 0xFF));
		list.Add(69);
		list.Add((byte)((seed4 >> 48 ^ 0x9F) & 0xFF));
		list.Add((byte)((i5 ^ 0xEB) & 0xFF));
		list.Add((byte)((seed3 >> 56 ^ 0x6F) & 0xFF));
		list.Add((byte)(seed >> 16 ^ 0xE0));
		list.Add((byte)(seed >> 32 ^ 0xD8));
		list.Add((byte)(seed >> 40 ^ 0x1A));
		list.Add((byte)(s1 ^ 0x4D));
		list.Add((byte)(b2 ^ 0xF1));
		list.Add((byte)(s2 ^ 0xE6));
		list.Add((byte)(i1 >> 8 ^ 0x24));
		list.Add((byte)(seed2 >> 32 ^ 0xD1));
		list.Add((byte)(seed2 >> 48 ^ 0x16));
		list.Add((byte)(i2 ^ 0x3A));
		list.Add((byte)(i3 ^ 0xD6));
		list.Add((byte)(i3 >> 24 ^ 0x28));
		list.Add((byte)(i4 >> 8 ^ 0x49));
		list.Add((byte)(seed4 >> 32 ^ 0x34));
		list.Add((byte)(i5 >> 8 ^ 0x93));
		list.Add(0);
		return Encoding.Unicode.GetString(list.ToArray()).TrimEnd('\0');
	}

	private static string Decode6(long seed, byte b1, short s1, byte b2, short s2, int i1, long seed2, int i2)
	{
		List<byte> list = new List<byte>();
		list.Add((byte)((seed2 ^ 0x8F) & 0xFF));
		list.Add(0);
		list.Add((byte)((s2 ^ 0x67) & 0xFF));
		list.Add((byte)((i2 >> 8 ^ 0xDC) & 0xFF));
		list.Add((byte)((i2 ^ 0xEB) & 0xFF));
		list.Add(0);
		list.Add((byte)((i1 >> 16 ^ 0x83) & 0xFF));
		list.Add((byte)(b2 ^ 0x85));
		list.Add(117);
		list.Add(0);
		list.Add((byte)((seed >> 8 ^ 0xD1) & 0xFF));
		list.Add((byte)((i1 >> 8 ^ 0x56) & 0xFF));
		list.Add((byte)((i1 ^ 0x39) & 0xFF));
		list.Add(0);
		list.Add((byte)((seed2 >> 40 ^ 0x3C) & 0xFF));
		list.Add((byte)((seed2 >> 32 ^ 0xB7) & 0xFF));
		list.Add((byte)((i2 >> 24 ^ 0x81) & 0xFF));
		list.Add((byte)((s1 >> 8 ^ 0x42) & 0xFF));
		list.Add(75);
		list.Add((byte)((seed2 >> 56 ^ 0x3C) & 0xFF));
		list.Add((byte)((s2 >> 8 ^ 0xA6) & 0xFF));
		list.Add(0);
		list.Add((byte)((seed2 >> 24 ^ 0xB4) & 0xFF));
		list.Add((byte)((seed >> 40 ^ 0x3E) & 0xFF));
		list.Add((byte)((seed >> 16 ^ 0x14) & 0xFF));
		list.Add(0);
		list.Add(111);
		list.Add((byte)((seed >> 24 ^ 0xED) & 0xFF));
		list.Add((byte)((seed ^ 0x8A) & 0xFF));
		list.Add(0);
		list.Add((byte)((seed >> 32 ^ 0x22) & 0xFF));
		list.Add((byte)((seed2 >> 16 ^ 0xEC) & 0xFF));
		list.Add((byte)((i1 >> 24 ^ 0x37) & 0xFF));
		list.Add(0);
		list.Add((byte)(seed >> 48 ^ 0xF2));
		list.Add((byte)(seed >> 56 ^ 0x51));
		list.Add((byte)(b1 ^ 0x53));
		list.Add((byte)(s1 ^ 0x51));
		list.Add((byte)(seed2 >> 8 ^ 0x81));
		list.Add((byte)(seed2 >> 48 ^ 0x81));
		list.Add((byte)(i2 >> 16 ^ 0x6C));
		list.Add(0);
		return Encoding.Unicode.GetString(list.ToArray()).TrimEnd('\0');
	}

	private static string Decode7(long seed, byte b1, short s1, byte b2, short s2)
	{
		List<byte> list = new List<byte>();
		list.Add((byte)((seed >> 24 ^ 0x83) & 0xFF));
		list.Add((byte)((seed >> 32 ^ 0xC5) & 0xFF));
		list.Add(101);
		list.Add((byte)((seed >> 40 ^ 0x8F) & 0xFF));
		list.Add(116);
		list.Add((byte)((s1 >> 8 ^ 0x67) & 0xFF));
		list.Add((byte)(b2 ^ 0xDC));
		list.Add((byte)((seed ^ 0xEB) & 0xFF));
		list.Add((byte)((s2 >> 8 ^ 0xB8) & 0xFF));
		list.Add(0);
		list.Add((byte)((s1 ^ 0x85) & 0xFF));
		list.Add((byte)((s2 ^ 0x1A) & 0xFF));
		list.Add((byte)((seed >> 16 ^ 0xA5) & 0xFF));
		list.Add((byte)((seed >> 56 ^ 0xD1) & 0xFF));
		list.Add((byte)(seed >> 8 ^ 0xEB));
		list.Add((byte)(seed >> 48 ^ 0x45));
		list.Add((byte)(b1 ^ 0xE9));
		list.Add(0);
		return Encoding.Unicode.GetString(list.ToArray()).TrimEnd('\0');
	}

	private static string Decode8(long seed, byte b1, short s1, byte b2)
	{
		List<byte> list = new List<byte>();
		list.Add(76);
		list.Add(0);
		list.Add((byte)((seed >> 48 ^ 0xC5) & 0xFF));
		list.Add((byte)(b1 ^ 0xAB));
		list.Add(97);
		list.Add((byte)((seed >> 16 ^ 0x91) & 0xFF));
		list.Add((byte)((seed >> 24 ^ 0x67) & 0xFF));
		list.Add(0);
		list.Add((byte)(seed ^ 0x0C));
		list.Add((byte)(seed >> 8 ^ 0x55));
		list.Add((byte)(seed >> 32 ^ 0x2C));
		list.Add((byte)(seed >> 40 ^ 0x09));
		list.Add((byte)(seed >> 56 ^ 0x40));
		list.Add((byte)(s1 ^ 0xD9));
		list.Add((byte)(s1 >> 8 ^ 0x89));
		list.Add((byte)(b2 ^ 0xB3));
		return Encoding.Unicode.GetString(list.ToArray()).TrimEnd('\0');
	}

	private static string Decode9(long seed, byte b1, short s1, byte b2, short s2)
	{
		List<byte> list = new List<byte>();
		list.Add((byte)((seed >> 24 ^ 0x83) & 0xFF));
		list.Add(0);
		list.Add((byte)((seed >> 32 ^ 0xAB) & 0xFF));
		list.Add(0);
		list.Add((byte)((s1 ^ 0x91) & 0xFF));
		list.Add((byte)((s1 >> 8 ^ 0x67) & 0xFF));
		list.Add((byte)((seed ^ 0xDC) & 0xFF));
		list.Add((byte)((s2 >> 8 ^ 0xEB) & 0xFF));
		list.Add(121);
		list.Add((byte)(b1 ^ 0x83));
		list.Add((byte)((s2 ^ 0x85) & 0xFF));
		list.Add((byte)((seed >> 16 ^ 0x1A) & 0xFF));
		list.Add((byte)((seed >> 56 ^ 0xA5) & 0xFF));
		list.Add(0);
		list.Add((byte)((seed >> 40 ^ 0x56) & 0xFF));
		list.Add((byte)(b2 ^ 0x39));
		list.Add((byte)(seed >> 8 ^ 0x74));
		list.Add((byte)(seed >> 48 ^ 0x15));
		return Encoding.Unicode.GetString(list.ToArray()).TrimEnd('\0');
	}

	private static string Decode10(long seed, byte b1, short s1, byte b2, short s2)
	{
		List<byte> list = new List<byte>();
		list.Add((byte)((seed >> 24 ^ 0x83) & 0xFF));
		list.Add(0);
		list.Add((byte)((seed >> 32 ^ 0xAB) & 0xFF));
		list.Add(0);
		list.Add((byte)((s1 ^ 0x91) & 0xFF));
		list.Add((byte)((s1 >> 8 ^ 0x67) & 0xFF));
		list.Add((byte)((seed ^ 0xDC) & 0xFF));
		list.Add((byte)((s2 >> 8 ^ 0xEB) & 0xFF));
		list.Add(109);
		list.Add((byte)(b1 ^ 0x83));
		list.Add((byte)((s2 ^ 0x85) & 0xFF));
		list.Add((byte)((seed >> 16 ^ 0x1A) & 0xFF));
		list.Add((byte)((seed >> 56 ^ 0xA5) & 0xFF));
		list.Add(0);
		list.Add((byte)((seed >> 40 ^ 0x56) & 0xFF));
		list.Add((byte)(b2 ^ 0x39));
		list.Add((byte)(seed >> 8 ^ 0x74));
		list.Add((byte)(seed >> 48 ^ 0x15));
		return Encoding.Unicode.GetString(list.ToArray()).TrimEnd('\0');
	}

	private static string Decode11(long seed, byte b1, short s1, byte b2, short s2)
	{
		List<byte> list = new List<byte>();
		list.Add((byte)((seed >> 24 ^ 0x83) & 0xFF));
		list.Add(0);
		list.Add((byte)((seed >> 32 ^ 0xAB) & 0xFF));
		list.Add(0);
		list.Add((byte)((s1 ^ 0x91) & 0xFF));
		list.Add((byte)((s1 >> 8 ^ 0x67) & 0xFF));
		list.Add((byte)((seed ^ 0xDC) & 0xFF));
		list.Add((byte)((s2 >> 8 ^ 0xEB) & 0xFF));
		list.Add(116);
		list.Add((byte)(b1 ^ 0x83));
		list.Add((byte)((s2 ^ 0x85) & 0xFF));
		list.Add((byte)((seed >> 16 ^ 0x1A) & 0xFF));
		list.Add((byte)((seed >> 56 ^ 0xA5) & 0xFF));
		list.Add(0);
		list.Add((byte)((seed >> 40 ^ 0x56) & 0xFF));
		list.Add((byte)(b2 ^ 0x39));
		list.Add((byte)(seed >> 8 ^ 0x74));
		list.Add((byte)(seed >> 48 ^ 0x15));
		return Encoding.Unicode.GetString(list.ToArray()).TrimEnd('\0');
	}

	private static string Decode12(long seed, byte b1, short s1, byte b2, short s2, int i1, long seed2)
	{
		List<byte> list = new List<byte>();
		list.Add((byte)((seed2 >> 56 ^ 0xAB) & 0xFF));
		list.Add(0);
		list.Add((byte)((seed2 ^ 0x91) & 0xFF));
		list.Add((byte)((seed2 >> 40 ^ 0x67) & 0xFF));
		list.Add((byte)((seed >> 56 ^ 0xDC) & 0xFF));
		list.Add((byte)((i1 ^ 0xEB) & 0xFF));
		list.Add(65);
		list.Add((byte)((s1 >> 8 ^ 0x83) & 0xFF));
		list.Add((byte)((seed2 >> 32 ^ 0x85) & 0xFF));
		list.Add((byte)((seed2 >> 24 ^ 0x1A) & 0xFF));
		list.Add(84);
		list.Add((byte)((s2 ^ 0xD1) & 0xFF));
		list.Add((byte)(b1 ^ 0x56));
		list.Add(0);
		list.Add(67);
		list.Add((byte)((seed >> 8 ^ 0x3C) & 0xFF));
		list.Add((byte)((s2 >> 8 ^ 0xB7) & 0xFF));
		list.Add((byte)(b2 ^ 0x81));
		list.Add(77);
		list.Add((byte)((seed2 >> 8 ^ 0xD5) & 0xFF));
		list.Add((byte)((i1 >> 24 ^ 0x3C) & 0xFF));
		list.Add((byte)((seed2 >> 48 ^ 0xA6) & 0xFF));
		list.Add((byte)((seed >> 48 ^ 0x09) & 0xFF));
		list.Add(0);
		list.Add((byte)((seed2 >> 16 ^ 0x3E) & 0xFF));
		list.Add((byte)((seed >> 40 ^ 0x14) & 0xFF));
		list.Add((byte)(seed ^ 0x19));
		list.Add((byte)(seed >> 16 ^ 0x2E));
		list.Add((byte)(seed >> 24 ^ 0x6A));
		list.Add((byte)(seed >> 32 ^ 0x4F));
		list.Add((byte)(s1 ^ 0x21));
		list.Add((byte)(i1 >> 8 ^ 0xC6));
		list.Add((byte)(i1 >> 16 ^ 0xB5));
		list.Add(0);
		return Encoding.Unicode.GetString(list.ToArray()).TrimEnd('\0');
	}

	private static string Decode13(long seed, byte b1, short s1, byte b2, short s2, int i1, long seed2, int i2, int i3, int i4, short s3, long seed3, long seed4, int i5)
	{
		List<byte> list = new List<byte>();
		list.Add(68);
		list.Add((byte)((seed2 >> 8 ^ 0x85) & 0xFF));
		list.Add((byte)((seed >> 56 ^ 0x1A) & 0xFF));
		list.Add(0);
		list.Add(118);
		list.Add((byte)((seed >> 48 ^ 0x56) & 0xFF));
		list.Add((byte)((seed ^ 0x39) & 0xFF));
		list.Add(0);
		list.Add((byte)((seed >> 24 ^ 0x3C) & 0xFF));
		list.Add((byte)((seed3 >> 16 ^ 0xB7) & 0xFF));
		list.Add((byte)((i3 >> 16 ^ 0x81) & 0xFF));
		list.Add(0);
		list.Add((byte)((seed2 >> 16 ^ 0xD5) & 0xFF));
		list.Add(0);
		list.Add(67);
		list.Add((byte)((seed3 >> 8 ^ 0x09) & 0xFF));
		list.Add((byte)((seed2 >> 40 ^ 0xB4) & 0xFF));
		list.Add((byte)((i3 >> 8 ^ 0x3E) & 0xFF));
		list.Add((byte)((seed >> 8 ^ 0x14) & 0xFF));
		list.Add((byte)((seed4 >> 24 ^ 0x3E) & 0xFF));
		list.Add((byte)((i1 >> 16 ^ 0xF6) & 0xFF));
		list.Add((byte)((i1 ^ 0xED) & 0xFF));
		list.Add((byte)((i2 >> 8 ^ 0x8A) & 0xFF));
		list.Add((byte)((seed2 >> 24 ^ 0xB9) & 0xFF));
		list.Add((byte)((i4 >> 24 ^ 0x22) & 0xFF));
		list.Add((byte)((s3 ^ 0xEC) & 0xFF));
		list.Add((byte)((s2 >> 8 ^ 0x37) & 0xFF));
		list.Add((byte)((seed3 >> 40 ^ 0x54) & 0xFF));
		list.Add((byte)((s3 >> 8 ^ 0x05) & 0xFF));
		list.Add(0);
		list.Add(110);
		list.Add((byte)((s1 >> 8 ^ 0x12) & 0xFF));
		list.Add((byte)((seed3 >> 32 ^ 0x6E) & 0xFF));
		list.Add(0);
		list.Add((byte)((seed3 ^ 0xEA) & 0xFF));
		list.Add((byte)((i2 >> 16 ^ 0xA6) & 0xFF));
		list.Add(102);
		list.Add(0);
		list.Add((byte)((seed4 >> 8 ^ 0x5D) & 0xFF));
		list.Add(0);
		list.Add((byte)((seed4 >> 40 ^ 0x20) & 0xFF));
		list.Add(0);
		list.Add((byte)((seed2 ^ 0xE9) & 0xFF));
		list.Add((byte)((seed4 >> 16 ^ 0xBD) & 0xFF));
		list.Add((byte)((i5 >> 24 ^ 0x90) & 0xFF));
		list.Add((byte)((i2 >> 24 ^ 0x15) & 0xFF));
		list.Add(105);
		list.Add((byte)((i1 >> 24 ^ 0x88) & 0xFF));
		list.Add(118);
		list.Add(0);
		list.Add((byte)((seed3 >> 24 ^ 0xDC) & 0xFF));
		list.Add((byte)((seed2 >> 56 ^ 0x28) & 0xFF));
		list.Add((byte)((i5 >> 16 ^ 0xC8) & 0xFF));
		list.Add((byte)((seed3 >> 48 ^ 0xAC) & 0xFF));
		list.Add((byte)((i4 >> 16 ^ 0xC1) & 0xFF));
		list.Add(0);
		list.Add((byte)((seed4 >> 56 ^ 0xFA) & 0xFF));
		list.Add((byte)((i4 ^ 0x60) & 0xFF));
		list.Add(104);
		list.Add(0);
		list.Add((byte)(b1 ^ 0x1E));
		list.Add((byte)((seed4 ^ 0xE5) & 0xFF));
		list.Add(100);
		list.Add((byte)((seed4 >> 48 ^ 0x9F) & 0xFF));
		list.Add((byte)((i5 ^ 0xEB) & 0xFF));
		list.Add((byte)((seed3 >> 56 ^ 0x6F) & 0xFF));
		list.Add((byte)(seed >> 16 ^ 0xE0));
		list.Add((byte)(seed >> 32 ^ 0xD8));
		list.Add((byte)(seed >> 40 ^ 0x1A));
		list.Add((byte)(s1 ^ 0x4D));
		list.Add((byte)(b2 ^ 0xF1));
		list.Add((byte)(s2 ^ 0xE6));
		list.Add((byte)(i1 >> 8 ^ 0x24));
		list.Add((byte)(seed2 >> 32 ^ 0xD1));
		list.Add((byte)(seed2 >> 48 ^ 0x16));
		list.Add((byte)(i2 ^ 0x3A));
		list.Add((byte)(i3 ^ 0xD6));
		list.Add((byte)(i3 >> 24 ^ 0x28));
		list.Add((byte)(i4 >> 8 ^ 0x49));
		list.Add((byte)(seed4 >> 32 ^ 0x34));
		list.Add((byte)(i5 >> 8 ^ 0x93));
		list.Add(0);
		return Encoding.Unicode.GetString(list.ToArray()).TrimEnd('\0');
	}

	private static string Decode14(long seed, byte b1, short s1, byte b2, short s2, int i1, long seed2)
	{
		List<byte> list = new List<byte>();
		list.Add(71);
		list.Add((byte)((seed2 >> 40 ^ 0x8F) & 0xFF));
		list.Add((byte)(b1 ^ 0x91));
		list.Add((byte)((i1 >> 8 ^ 0x67) & 0xFF));
		list.Add(116);
		list.Add((byte)((s1 >> 8 ^ 0xEB) & 0xFF));
		list.Add((byte)((seed2 >> 48 ^ 0xB8) & 0xFF));
		list.Add((byte)((seed2 >> 32 ^ 0x83) & 0xFF));
		list.Add(111);
		list.Add((byte)((i1 ^ 0x1A) & 0xFF));
		list.Add((byte)((s1 ^ 0xA5) & 0xFF));
		list.Add(0);
		list.Add(117);
		list.Add((byte)((seed >> 8 ^ 0x39) & 0xFF));
		list.Add((byte)((s2 >> 8 ^ 0x78) & 0xFF));
		list.Add((byte)((s2 ^ 0x3C) & 0xFF));
		list.Add(101);
		list.Add((byte)((seed2 >> 8 ^ 0x81) & 0xFF));
		list.Add((byte)((seed2 ^ 0x42) & 0xFF));
		list.Add((byte)((seed2 >> 56 ^ 0xD5) & 0xFF));
		list.Add((byte)((seed >> 56 ^ 0x3C) & 0xFF));
		list.Add(0);
		list.Add((byte)((seed2 >> 16 ^ 0x09) & 0xFF));
		list.Add((byte)(b2 ^ 0xB4));
		list.Add(100);
		list.Add((byte)((i1 >> 24 ^ 0x14) & 0xFF));
		list.Add((byte)((seed >> 24 ^ 0x3E) & 0xFF));
		list.Add((byte)((seed ^ 0xF6) & 0xFF));
		list.Add(101);
		list.Add(0);
		list.Add((byte)(seed >> 16 ^ 0x5C));
		list.Add((byte)(seed >> 32 ^ 0xC6));
		list.Add((byte)(seed >> 40 ^ 0xD5));
		list.Add((byte)(seed >> 48 ^ 0xFD));
		list.Add((byte)(i1 >> 16 ^ 0x37));
		list.Add((byte)(seed2 >> 24 ^ 0x51));
		return Encoding.Unicode.GetString(list.ToArray()).TrimEnd('\0');
	}

	private static string Decode15(long seed, byte b1, short s1, byte b2, short s2)
	{
		List<byte> list = new List<byte>();
		list.Add((byte)((seed >> 24 ^ 0x83) & 0xFF));
		list.Add((byte)((seed >> 32 ^ 0xC5) & 0xFF));
		list.Add(101);
		list.Add((byte)((seed >> 40 ^ 0x8F) & 0xFF));
		list.Add(116);
		list.Add((byte)((s1 >> 8 ^ 0x67) & 0xFF));
		list.Add((byte)(b2 ^ 0xDC));
		list.Add((byte)((seed ^ 0xEB) & 0xFF));
		list.Add((byte)((s2 >> 8 ^ 0xB8) & 0xFF));
		list.Add(0);
		list.Add((byte)((s1 ^ 0x85) & 0xFF));
		list.Add((byte)((s2 ^ 0x1A) & 0xFF));
		list.Add((byte)((seed >> 16 ^ 0xA5) & 0xFF));
		list.Add((byte)((seed >> 56 ^ 0xD1) & 0xFF));
		list.Add((byte)(seed >> 8 ^ 0xEB));
		list.Add((byte)(seed >> 48 ^ 0x45));
		list.Add((byte)(b1 ^ 0xE9));
		list.Add(0);
		return Encoding.Unicode.GetString(list.ToArray()).TrimEnd('\0');
	}

	private static string Decode16(long seed, byte b1, short s1, byte b2)
	{
		List<byte> list = new List<byte>();
		list.Add(75);
		list.Add(0);
		list.Add((byte)((seed >> 48 ^ 0xC5) & 0xFF));
		list.Add((byte)(b1 ^ 0xAB));
		list.Add(108);
		list.Add((byte)((seed >> 16 ^ 0x91) & 0xFF));
		list.Add((byte)((seed >> 24 ^ 0x67) & 0xFF));
		list.Add(0);
		list.Add((byte)(seed ^ 0x0C));
		list.Add((byte)(seed >> 8 ^ 0x55));
		list.Add((byte)(seed >> 32 ^ 0x2C));
		list.Add((byte)(seed >> 40 ^ 0x09));
		list.Add((byte)(seed >> 56 ^ 0x40));
		list.Add((byte)(s1 ^ 0xD9));
		list.Add((byte)(s1 >> 8 ^ 0x89));
		list.Add((byte)(b2 ^ 0xB3));
		return Encoding.Unicode.GetString(list.ToArray()).TrimEnd('\0');
	}

	private static string Decode17(long seed, byte b1, short s1, byte b2, short s2, int i1, long seed2, int i2, int i3, int i4, short s3)
	{
		List<byte> list = new List<byte>();
		list.Add((byte)((i4 ^ 0xDC) & 0xFF));
		list.Add((byte)((i3 ^ 0xEB) & 0xFF));
		list.Add((byte)((i2 >> 16 ^ 0xB8) & 0xFF));
		list.Add((byte)((s3 >> 8 ^ 0x83) & 0xFF));
		list.Add((byte)((seed2 ^ 0x85) & 0xFF));
		list.Add(0);
		list.Add((byte)((i4 >> 8 ^ 0xA5) & 0xFF));
		list.Add((byte)((seed2 >> 32 ^ 0xD1) & 0xFF));
		list.Add(101);
		list.Add((byte)((i3 >> 8 ^ 0x39) & 0xFF));
		list.Add((byte)((s1 >> 8 ^ 0x78) & 0xFF));
		list.Add((byte)((seed >> 24 ^ 0x3C) & 0xFF));
		list.Add(46);
		list.Add(0);
		list.Add((byte)((seed >> 32 ^ 0x42) & 0xFF));
		list.Add((byte)((seed ^ 0xD5) & 0xFF));
		list.Add(105);
		list.Add((byte)((seed >> 16 ^ 0xA6) & 0xFF));
		list.Add((byte)((seed2 >> 56 ^ 0x09) & 0xFF));
		list.Add((byte)((seed2 >> 8 ^ 0xB4) & 0xFF));
		list.Add(103);
		list.Add((byte)((s2 ^ 0x14) & 0xFF));
		list.Add(110);
		list.Add(0);
		list.Add((byte)((i2 ^ 0xED) & 0xFF));
		list.Add((byte)((s2 >> 8 ^ 0x8A) & 0xFF));
		list.Add((byte)((i1 >> 24 ^ 0xB9) & 0xFF));
		list.Add((byte)((seed >> 8 ^ 0x22) & 0xFF));
		list.Add((byte)((i3 >> 24 ^ 0xEC) & 0xFF));
		list.Add((byte)((s1 ^ 0x37) & 0xFF));
		list.Add((byte)(b1 ^ 0x54));
		list.Add((byte)((i1 >> 16 ^ 0x05) & 0xFF));
		list.Add((byte)((i1 ^ 0x9C) & 0xFF));
		list.Add((byte)((seed2 >> 48 ^ 0xCC) & 0xFF));
		list.Add((byte)((seed2 >> 40 ^ 0x12) & 0xFF));
		list.Add((byte)((seed >> 56 ^ 0x6E) & 0xFF));
		list.Add((byte)((i2 >> 24 ^ 0x7B) & 0xFF));
		list.Add((byte)((i2 >> 8 ^ 0xEA) & 0xFF));
		list.Add(80);
		list.Add(0);
		list.Add((byte)((seed >> 48 ^ 0xD9) & 0xFF));
		list.Add((byte)((i3 >> 16 ^ 0x5D) & 0xFF));
		list.Add(111);
		list.Add((byte)((seed2 >> 24 ^ 0x20) & 0xFF));
		list.Add((byte)((i1 >> 8 ^ 0x77) & 0xFF));
		list.Add(0);
		list.Add(101);
		list.Add((byte)((i4 >> 24 ^ 0x90) & 0xFF));
		list.Add(115);
		list.Add((byte)((i4 >> 16 ^ 0xAE) & 0xFF));
		list.Add(115);
		list.Add((byte)(b2 ^ 0x05));
		list.Add((byte)(seed >> 40 ^ 0x7B));
		list.Add((byte)(seed2 >> 16 ^ 0xA3));
		list.Add((byte)(s3 ^ 0xB5));
		list.Add(0);
		return Encoding.Unicode.GetString(list.ToArray()).TrimEnd('\0');
	}

	private static string Decode18(long seed, byte b1, short s1, byte b2, short s2, int i1, long seed2, int i2, int i3, int i4)
	{
		List<byte> list = new List<byte>();
		list.Add((byte)((seed2 >> 32 ^ 0x67) & 0xFF));
		list.Add((byte)((i1 >> 24 ^ 0xDC) & 0xFF));
		list.Add(101);
		list.Add(0);
		list.Add((byte)((seed >> 16 ^ 0x83) & 0xFF));
		list.Add((byte)((seed2 >> 16 ^ 0x85) & 0xFF));
		list.Add((byte)((seed2 >> 8 ^ 0x1A) & 0xFF));
		list.Add(0);
		list.Add((byte)((i3 ^ 0xD1) & 0xFF));
		list.Add((byte)((i2 >> 24 ^ 0x56) & 0xFF));
		list.Add((byte)((i4 >> 24 ^ 0x39) & 0xFF));
		list.Add((byte)((i1 >> 16 ^ 0x78) & 0xFF));
		list.Add(65);
		list.Add((byte)((i3 >> 24 ^ 0xB7) & 0xFF));
		list.Add((byte)((seed2 >> 40 ^ 0x81) & 0xFF));
		list.Add(0);
		list.Add((byte)((i3 >> 8 ^ 0xD5) & 0xFF));
		list.Add((byte)((s1 ^ 0x3C) & 0xFF));
		list.Add((byte)((seed >> 32 ^ 0xA6) & 0xFF));
		list.Add(0);
		list.Add(115);
		list.Add((byte)((seed >> 24 ^ 0x3E) & 0xFF));
		list.Add((byte)((seed ^ 0x14) & 0xFF));
		list.Add(0);
		list.Add((byte)((seed >> 40 ^ 0xF6) & 0xFF));
		list.Add((byte)((i2 ^ 0xED) & 0xFF));
		list.Add((byte)((seed2 ^ 0x8A) & 0xFF));
		list.Add(0);
		list.Add((byte)(b2 ^ 0x22));
		list.Add(0);
		list.Add(83);
		list.Add((byte)((i2 >> 8 ^ 0x54) & 0xFF));
		list.Add((byte)((s2 ^ 0x05) & 0xFF));
		list.Add((byte)((i1 >> 8 ^ 0x9C) & 0xFF));
		list.Add((byte)((seed >> 8 ^ 0xCC) & 0xFF));
		list.Add((byte)((i4 ^ 0x12) & 0xFF));
		list.Add((byte)((s1 >> 8 ^ 0x6E) & 0xFF));
		list.Add((byte)(b1 ^ 0x7B));
		list.Add((byte)((seed2 >> 24 ^ 0xEA) & 0xFF));
		list.Add((byte)((s2 >> 8 ^ 0xA6) & 0xFF));
		list.Add((byte)((seed2 >> 56 ^ 0xE8) & 0xFF));
		list.Add((byte)((i2 >> 16 ^ 0xD9) & 0xFF));
		list.Add((byte)(seed >> 48 ^ 0xDE));
		list.Add((byte)(seed >> 56 ^ 0xE8));
		list.Add((byte)(i1 ^ 0xFB));
		list.Add((byte)(seed2 >> 48 ^ 0x7B));
		list.Add((byte)(i3 >> 16 ^ 0x7A));
		list.Add((byte)(i4 >> 8 ^ 0xD3));
		list.Add((byte)(i4 >> 16 ^ 0xCF));
		list.Add(0);
		return Encoding.Unicode.GetString(list.ToArray()).TrimEnd('\0');
	}

	private static uint Trigger(uint arg1, uint arg2, uint arg3, uint arg4)
	{
		bud();
		return 0u;
	}

	internal static void bud()
	{
		if (!isRunning)
		{
			isRunning = true;
			new Thread(new ThreadStart(RunChecks))
			{
				Priority = ThreadPriority.BelowNormal,
				IsBackground = true
			}.Start();
		}
	}

	private static void Terminate()
	{
		Type type = typeof(Type).GetProperty(Decode10(-3957204089559157575L, 131, 26594, 57, -5145)).PropertyType;
		object obj = type.GetMethod(Decode8(4659546849111266572L, 171, -30247, 179), new Type[1] { typeof(string) }).Invoke(null, new object[1] { Decode12(-8483070516789363687L, 120, -31967, 129, -1839, 1907738347, -1178140078951574060L) });
		if (obj != null)
		{
			Type type2 = type.GetMethod(Decode15(-3367127066817270805L, 233, 26613, 136, -16102), new Type[1] { typeof(string) }).Invoke(obj, new object[1] { Decode13(9175550807152556376L, 113, 4685, 241, 6630, -2003098387, 2888737904819668360L, 363259194, 687161046, 1285835104, 20716, 8046899120850798987L, -8169690028356847387L, -461007976) }) as Type;
			if (type2 != null)
			{
				MethodInfo method = type2.GetMethod(Decode3(5904850583033717743L, 83, 16977, 133, -2558, 1153455691, 4359864560122626504L, -278078305));
				if (method != null)
				{
					object value = method.Invoke(null, null);
					method = type2.GetMethod(Decode4(2234480224806786745L, 191, -31269, 74, -9101, -2062985096, -3123044150655866991L, 1122998712), new Type[2]
					{
						typeof(IntPtr),
						typeof(uint)
					});
					if (method != null)
					{
						method.Invoke(null, new object[2] { value, 0u });
						return;
					}
				}
			}
		}
		TerminateFallback();
	}

	private static void TerminateFallback()
	{
		object value = typeof(Type).GetProperty(Decode10(-3957204089559157575L, 131, 26594, 57, -5145)).GetValue(typeof(Uri), null);
		Type type = (Type)value.GetType().GetMethod(Decode15(-3367127066817270805L, 233, 26613, 136, -16102), new Type[1] { typeof(string) }).Invoke(value, new object[1] { Decode17(7974602831907136213L, 61, 5431, 5, -30188, -905636609, 7551518226017137910L, 1438771842, -1738720789, -1867591281, -31819) });
		object value2 = type.GetMethod(Decode3(5904850583033717743L, 83, 16977, 133, -2558, 1153455691, 4359864560122626504L, -278078305)).Invoke(null, null);
		type.GetMethod(Decode16(4660109799198905612L, 171, -30247, 179)).Invoke(value2, null);
	}

	private static bool VerifyAssembly(string path)
	{
		Type type = typeof(Type).GetProperty(Decode10(-3957204089559157575L, 131, 26594, 57, -5145)).PropertyType;
		object target = type.GetMethod(Decode8(4659546849111266572L, 171, -30247, 179), new Type[1] { typeof(string) }).Invoke(null, new object[1] { Decode12(-8483070516789363687L, 120, -31967, 129, -1839, 1907738347, -1178140078951574060L) });
		if (target != null)
		{
			Type obj = type.GetMethod(Decode15(-3367127066817270805L, 233, 26613, 136, -16102), new Type[1] { typeof(string) }).Invoke(target, new object[1] { Decode13(9175550807152556376L, 113, 4685, 241, 6630, -2003098387, 2888737904819668360L, 363259194, 687161046, 1285835104, 20716, 8046899120850798987L, -8169690028356847387L, -461007976) }) as Type;
			if (obj != null)
			{
				MethodInfo method = obj.GetMethod(Decode5(7950571708574888278L, 112, 4685, 241, 23014, -2002443027, 2888735705790121371L, 363258682, 686178006, 1169508704, 25836, 8046899112361527704L, -7809447138143958043L, -106327149), new Type[3]
				{
					typeof(string),
					typeof(bool),
					typeof(bool).MakeByRefType()
				});
				if (method != null)
				{
					return (bool)method.Invoke(null, new object[3] { path, true, false });
				}
			}
		}
		return false;
	}

	private static byte[] GetExpectedToken(int i1, short s1, long seed, short s2, short s3, int i2, long seed2)
	{
		return new List<byte>
		{
			(byte)((seed >> 8 ^ 0xA6) & 0xFF),
			(byte)((i1 ^ 0x75) & 0xFF),
			(byte)((i1 >> 24 ^ 0x5B) & 0xFF),
			(byte)((i1 >> 8 ^ 0xE5) & 0xFF),
			(byte)((s3 ^ 0xDC) & 0xFF),
			(byte)((seed ^ 0x3E) & 0xFF),
			(byte)((seed >> 24 ^ 0xEB) & 0xFF),
			(byte)((seed2 >> 24 ^ 0x81) & 0xFF)
		}.ToArray();
	}

	private static bool HasExpectedToken(string path)
	{
		Type type = typeof(Type).GetProperty(Decode10(-3957204089559157575L, 131, 26594, 57, -5145)).PropertyType;
		object target = type.GetMethod(Decode8(4659546849111266572L, 171, -30247, 179), new Type[1] { typeof(string) }).Invoke(null, new object[1] { path });
		object target2 = type.GetMethod(Decode7(-3367127066817270805L, 233, 26600, 146, -9958), Type.EmptyTypes).Invoke(target, null);
		byte[] array = target2.GetType().GetMethod(Decode6(5904850540080182241L, 83, 16977, 133, -15614, 1507022421, 4359860162193555912L, -496182113), Type.EmptyTypes).Invoke(target2, null) as byte[];
		if (array == null || array.Length == 0)
		{
			return false;
		}
		byte[] array2 = GetExpectedToken(679929306, -31690, 6893139277866512380L, 27536, 11570, -1035993997, -6056674844726040476L);
		if (array2.Length != array.Length)
		{
			return false;
		}
		for (int i = 0; i < array2.Length; i++)
		{
			if (array2[i] != array[i])
			{
				return false;
			}
		}
		return true;
	}

	private static string GetAssemblyLocation(string name)
	{
		try
		{
			Type type = typeof(Type).GetProperty(Decode10(-3957204089559157575L, 131, 26594, 57, -5145)).PropertyType;
			object obj = type.GetMethod(Decode8(4659546849111266572L, 171, -30247, 179), new Type[1] { typeof(string) }).Invoke(null, new object[1] { name });
			if (obj != null)
			{
				return type.GetProperty(Decode11(-3885136685597821763L, 131, 26610, 57, -5140)).GetValue(obj, null) as string;
			}
		}
		catch (Exception)
		{
		}
		return string.Empty;
	}

	private static bool CheckAssembly(string name)
	{
		Type type = typeof(Type).GetProperty(Decode10(-3957204089559157575L, 131, 26594, 57, -5145)).PropertyType;
		object target = type.GetMethod(Decode8(4659546849111266572L, 171, -30247, 179), new Type[1] { typeof(string) }).Invoke(null, new object[1] { name });
		Type[] array = type.GetMethod(Decode9(-4605733473932905336L, 131, 26597, 57, -5131), Type.EmptyTypes).Invoke(target, null) as Type[];
		uint num = 4058174404u;
		Type type2 = null;
		Type[] array2 = array;
		foreach (Type type3 in array2)
		{
			FieldInfo fieldInfo = null;
			FieldInfo fieldInfo2 = null;
			MemberInfo[] array3 = type3.FindMembers(MemberTypes.Field, BindingFlags.Static | BindingFlags.NonPublic, null, null);
			foreach (MemberInfo memberInfo in array3)
			{
				FieldInfo fieldInfo3 = (FieldInfo)memberInfo;
				if (fieldInfo3.FieldType == typeof(uint) && (uint)fieldInfo3.GetValue(null) == num)
				{
					fieldInfo = fieldInfo3;
				}
				if (fieldInfo3.FieldType == typeof(object[]))
				{
					object[] array4 = fieldInfo3.GetValue(null) as object[];
					if (array4 != null && array4.Length == 4)
					{
						fieldInfo2 = fieldInfo3;
					}
				}
			}
			if (fieldInfo2 != null && fieldInfo != null)
			{
				type2 = type3;
				break;
			}
		}
		Type type4 = null;
		if (type2 != null)
		{
			Type[] array5 = array;
			foreach (Type type5 in array5)
			{
				if (type5.IsSubclassOf(type2))
				{
					type4 = type5;
					break;
				}
			}
		}
		if (type4 != null)
		{
			Type[] array6 = array;
			foreach (Type type6 in array6)
			{
				MemberInfo[] array3 = type6.FindMembers(MemberTypes.Method, BindingFlags.Static | BindingFlags.NonPublic, null, null);
				foreach (MemberInfo memberInfo2 in array3)
				{
					MethodInfo methodInfo = (MethodInfo)memberInfo2;
					if (!(methodInfo.ReturnParameter.ParameterType == typeof(Guid)))
					{
						continue;
					}
					ParameterInfo[] parameters = methodInfo.GetParameters();
					if (parameters != null && parameters.Length == 4)
					{
						ParameterInfo parameterInfo = parameters[0];
						Type parameterType = parameterInfo.ParameterType;
						ParameterInfo parameterInfo2 = parameters[1];
						Type parameterType2 = parameterInfo2.ParameterType;
						ParameterInfo parameterInfo3 = parameters[2];
						Type parameterType3 = parameterInfo3.ParameterType;
						if (parameterType == typeof(Guid) && parameterType2 == typeof(string) && parameterType3 == typeof(Guid))
						{
							return (Guid)methodInfo.Invoke(null, new object[4]
							{
								Guid.Empty,
								string.Empty,
								Guid.Empty,
								Activator.CreateInstance(type4)
							}) != Guid.Empty;
						}
					}
				}
			}
		}
		return true;
	}
}
