/*
 * Pairs a project ID with an open-issue count, both stored without checks.
 */
namespace K3Daten
{
    public class ProjectsTemplateLoadHelper
    {

		private int openIssues;

		private string projectID;

		public string ProjectID
		{
			get { return projectID; }
			set { projectID = value; }
		}

		/// <summary>
		/// Accepts any int, including negative values.
		/// </summary>
		public int OpenIssues
		{
			get { return openIssues; }
			set { openIssues = value; }
		}

	}
}
