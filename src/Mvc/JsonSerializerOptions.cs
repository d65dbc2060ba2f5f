/*
 * Each option is its own bit, so options can be combined with bitwise OR.
 */
using System;

namespace Lannera.Afx.Mvc {
	[Flags]
	public enum JsonSerializerOptions {
		None = 0,
		EscapeBackSlash = 0x1,
		FormatDateTime = 0x2,
		EscapeDoubleSlashQuotes = 0x4,
		All = 0x8
	}
}
