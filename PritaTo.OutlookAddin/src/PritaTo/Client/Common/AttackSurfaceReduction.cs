using System;
using Microsoft.Win32;

namespace PritaTo.Client.Common
{
	/// <summary>
	/// Reads Windows Defender Attack Surface Reduction rule state for child-process
	/// creation by Office applications.
	/// </summary>
	public static class AttackSurfaceReduction
	{
		// ASR rule GUID: "Block all Office applications from creating child processes".
		public const string BLOCK_OFFICE_CHILD_PROCESSES = "D4F940AB-401B-4EFC-AADC-AD5F3C50688A";

		public const string BLOCK_OFFICE_CHILD_PROCESSES_NAME = "Block all Office applications from creating child processes";

		/// <summary>
		/// Group Policy location; it takes precedence over the local rule config below.
		/// </summary>
		private const string POLICY_RULES_KEY = @"SOFTWARE\Policies\Microsoft\Windows Defender\Windows Defender Exploit Guard\ASR\Rules";
		private const string LOCAL_RULES_KEY = @"SOFTWARE\Microsoft\Windows Defender\Windows Defender Exploit Guard\ASR\Rules";

		// Documented DWORD values under each rule GUID key:
		//   0 = Disabled, 1 = Block, 2 = Audit, 6 = Warn.
		// The negative entry is a local synthetic meaning "no verdict".
		public enum RuleState
		{
			/// <summary>
			/// Not a registry value; marks a rule with no readable or recognised setting.
			/// </summary>
			NotConfigured = -1,
			Disabled = 0,
			Block = 1,
			Audit = 2,
			/// <summary>
			/// Values 3 to 5 are not defined, so ParseRuleState maps them to NotConfigured.
			/// </summary>
			Warn = 6
		}

		/// <summary>
		/// Resolves the effective state of an ASR rule, preferring policy config
		/// over the local rule config. NotConfigured only when neither key holds
		/// a readable value.
		/// </summary>
		public static RuleState GetRuleState(string ruleId)
		{
			try
			{
				// Only a recognised policy value stops the lookup; a missing or unknown policy
				// value falls through to the local key.
				RuleState policy = ReadRule(POLICY_RULES_KEY, ruleId);
				if (policy != RuleState.NotConfigured)
					return policy;

				return ReadRule(LOCAL_RULES_KEY, ruleId);
			}
			catch (Exception ex)
			{
				// Registry errors are logged and treated as no verdict, so callers assume the
				// launch is allowed.
				ErrorHandling.Log(ex, true);
				return RuleState.NotConfigured;
			}
		}

		/// <summary>
		/// True when ASR would deny Office child-process creation, i.e. the rule
		/// is set to Block or Warn. Audit and Disabled let the launch through.
		/// </summary>
		public static bool BlocksOfficeChildProcesses
		{
			get { return Denies(GetRuleState(BLOCK_OFFICE_CHILD_PROCESSES)); }
		}

		/// <summary>
		/// Plain-language sentence describing an enforced block, or empty when
		/// nothing is being blocked. Appended to a launch-failure message.
		/// </summary>
		public static string DescribeOfficeChildProcessBlock()
		{
			// Never throws: it feeds an error message and returns empty on any failure.
			try
			{
				RuleState state = GetRuleState(BLOCK_OFFICE_CHILD_PROCESSES);
				if (Denies(state))
				{
					return " Defender ASR \"" + BLOCK_OFFICE_CHILD_PROCESSES_NAME
						+ "\" is set to " + state.ToString()
						+ ", which denies this launch. Exclude the executable or disable the rule.";
				}
			}
			catch (Exception ex)
			{
				ErrorHandling.Log(ex, true);
			}

			return string.Empty;
		}

		public static bool Denies(RuleState state)
		{
			// Warn also denies here because the launch is blocked unless the user overrides it.
			return state == RuleState.Block || state == RuleState.Warn;
		}

		/// <summary>
		/// Maps a raw registry value to a RuleState. Anything that is not a
		/// recognised documented value (disabled/block/audit/warn) maps to
		/// NotConfigured, so unknown values can never be mistaken for a decision.
		/// </summary>
		public static RuleState ParseRuleState(object value)
		{
			if (value == null)
				return RuleState.NotConfigured;

			int raw;
			// Registry DWORDs arrive as int; other types, such as string values, are trimmed and
			// parsed. Example: " 1 " becomes Block.
			if (value is int)
			{
				raw = (int)value;
			}
			else if (!int.TryParse(value.ToString().Trim(), out raw))
			{
				return RuleState.NotConfigured;
			}

			// Enum.IsDefined would accept -1, so a stored -1 also becomes NotConfigured, the same
			// result.
			if (Enum.IsDefined(typeof(RuleState), raw))
				return (RuleState)raw;

			System.Diagnostics.Trace.Write("ASR rule has unrecognised state " + raw + ".");
			return RuleState.NotConfigured;
		}

		private static RuleState ReadRule(string keyName, string ruleId)
		{
			// Reads HKLM via GetValueEitherView, so a rule written under either registry view is
			// picked up.
			return ParseRuleState(RegistryHelper.GetValueEitherView(
				RegistryHive.LocalMachine, keyName, ruleId));
		}
	}
}
