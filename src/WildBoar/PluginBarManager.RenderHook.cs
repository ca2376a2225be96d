/*
 * Keeps the Grasshopper ribbon's tabs matching a saved layout. EnsureRenderHook attaches a
 * RibbonSentry to the ribbon's window handle, or a Paint handler when no handle exists or
 * attaching fails. On each paint, OnRibbonBeforePaint compares a fingerprint of the tab names with
 * _expectedFingerprint and calls ApplySavedConfig when they differ. Static fields shared across
 * calls limit how often it reapplies.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;
using Grasshopper.GUI.Ribbon;

namespace WildBoar
{
	public static partial class PluginBarManager
	{
		/// <summary>
		/// Searches depth-first, starting with root itself, and returns the first control of type
		/// T, or null if there is none.
		/// </summary>
		private static T FindControlRecursive<T>(Control root) where T : Control
		{
			T value = root as T;
			if (value != null)
			{
				return value;
			}
			foreach (Control child in root.Controls)
			{
				T found = FindControlRecursive<T>(child);
				if (found != null)
				{
					return found;
				}
			}
			return null;
		}

		private static void EnsureRenderHook(GH_Ribbon ribbon)
		{
			if (ribbon == null)
			{
				return;
			}
			// Rehooks only when the ribbon is a new one; any existing sentry is released before a
			// new one is attached.
			if (_hookedRibbon != ribbon && !ribbon.IsDisposed)
			{
				try
				{
					ribbon.Paint -= OnRibbonPaint;
				}
				catch
				{
				}
				try
				{
					_sentry?.ReleaseHandle();
				}
				catch
				{
				}
				_sentry = null;
				try
				{
					if (ribbon.IsHandleCreated)
					{
						// Returns early on the handle route, so the Paint handler is not also
						// subscribed.
						_hookedRibbon = ribbon;
						_sentry = new RibbonSentry();
						_sentry.AssignHandle(ribbon.Handle);
						return;
					}
				}
				catch (Exception ex)
				{
					// Logs the exception type, then falls back to the Paint handler.
					Log(WbMsg.Hook(ex.GetType().Name));
					try
					{
						_sentry?.ReleaseHandle();
					}
					catch
					{
					}
					_sentry = null;
				}
				try
				{
					ribbon.Paint += OnRibbonPaint;
					_hookedRibbon = ribbon;
				}
				catch
				{
				}
			}
		}

		private static void OnRibbonPaint(object sender, PaintEventArgs e)
		{
			OnRibbonBeforePaint();
		}

		private static void OnRibbonBeforePaint()
		{
			try
			{
				// Skips the check while a layout is being applied.
				if (_applying)
				{
					return;
				}
				GH_Ribbon gH_Ribbon = CurrentRibbon();
				if (gH_Ribbon == null)
				{
					return;
				}
				List<ToolbarLayoutEntry> config = GetConfig();
				if (config == null || config.Count == 0)
				{
					return;
				}
				string text = Fingerprint(gH_Ribbon);
				if (string.Equals(text, _expectedFingerprint, StringComparison.Ordinal))
				{
					_lastFailedDrift = null;
					_rapidChangeCount = 0;
					return;
				}
				// A drift already given up on is ignored until the layout changes again.
				if (string.Equals(text, _lastFailedDrift, StringComparison.Ordinal))
				{
					return;
				}
				DateTime now = DateTime.Now;
				TimeSpan timeSpan = now - _lastApplyTime;
				// Five reapplies in a row, each within 2 s of the last, start a 30 s cooldown.
				if (timeSpan.TotalMilliseconds < 2000.0)
				{
					_rapidChangeCount++;
					if (_rapidChangeCount >= 5)
					{
						_cooldownUntil = now.AddMilliseconds(30000.0);
						_lastFailedDrift = text;
						_rapidChangeCount = 0;
						return;
					}
				}
				else
				{
					_rapidChangeCount = 0;
				}
				if (DateTime.Now < _cooldownUntil)
				{
					return;
				}
				ApplySavedConfig();
				_lastApplyTime = DateTime.Now;
			}
			catch
			{
			}
		}

		/// <summary>
		/// Joins the tabs' full names with newlines in ribbon order, so adding, removing or
		/// reordering tabs changes the result.
		/// </summary>
		private static string Fingerprint(GH_Ribbon ribbon)
		{
			StringBuilder stringBuilder = new StringBuilder();
			foreach (GH_RibbonTab current in ribbon.Tabs)
			{
				if (stringBuilder.Length > 0)
				{
					stringBuilder.Append('\n');
				}
				stringBuilder.Append(current.NameFull);
			}
			return stringBuilder.ToString();
		}
	}
}
