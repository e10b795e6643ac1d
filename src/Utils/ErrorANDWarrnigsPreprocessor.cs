using System.Collections.Generic;
using Autodesk.Revit.DB;

namespace RevitPOVPlugIn.Utils
{
	/// <summary>
	/// Failure preprocessor for the add-in's own transactions: warnings are deleted so they never
	/// reach the user, and any error makes the transaction roll back on Commit. The description of
	/// every failure is kept, errors first, for the caller to report.
	/// </summary>
	public class ErrorANDWarrnigsPreprocessor : IFailuresPreprocessor
	{
		private readonly List<string> m_errorMessages = new List<string>();
		private readonly List<string> m_warningMessages = new List<string>();

		/// <summary>
		/// Descriptions of the failures seen so far, errors before warnings; empty when there were
		/// none.
		/// </summary>
		public List<string> failedMessages()
		{
			List<string> messages = new List<string>(m_errorMessages);
			messages.AddRange(m_warningMessages);
			return messages;
		}

		public FailureProcessingResult PreprocessFailures(FailuresAccessor failuresAccessor)
		{
			if (failuresAccessor == null)
				return FailureProcessingResult.Continue;

			IList<FailureMessageAccessor> failures = failuresAccessor.GetFailureMessages();
			if (failures == null || failures.Count == 0)
				return FailureProcessingResult.Continue;

			bool hasErrors = false;
			foreach (FailureMessageAccessor failure in failures)
			{
				string text = failure.GetDescriptionText();
				FailureSeverity severity = failure.GetSeverity();
				if (severity == FailureSeverity.None)
					continue;

				if (severity == FailureSeverity.Warning)
				{
					if (!string.IsNullOrEmpty(text))
						m_warningMessages.Add(text);

					failuresAccessor.DeleteWarning(failure);
				}
				else
				{
					if (!string.IsNullOrEmpty(text))
						m_errorMessages.Add(text);

					hasErrors = true;
				}
			}

			return hasErrors ? FailureProcessingResult.ProceedWithRollBack : FailureProcessingResult.Continue;
		}
	}
}
