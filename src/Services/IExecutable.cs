/*
 * A disposable, runnable unit that receives string settings and a user id, and exposes trace text.
 */
using System;
using System.Collections.Generic;

namespace Lannera.Afx.Services {
	public interface IExecutable : IDisposable {
		Dictionary<string, string> Settings { get; set; }
		long UserID { get; set; }
		string TraceInfo { get; }

		void Run();
	}
}
