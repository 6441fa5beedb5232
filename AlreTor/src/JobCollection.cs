using System.Collections.Generic;
using System.Xml.XPath;

namespace AlreTor
{
    public class JobCollection 
    {
        private string jobListFile;
        private List<AlreTorJob> jobList;

        public string JobListFile
        {
            get { return jobListFile; }
            set { jobListFile = value; }
        }


        /// <summary>
        /// Get the Transferinformation from the XMLFILE, specified in JobListFile
        /// <para>FillFromXml</para>
        /// </summary>
        /// <returns></returns>
        public bool FillFromXml()
        {
            // xpath zeugs
            jobList = new List<AlreTorJob>();
            XPathDocument myXpDoc = new XPathDocument(JobListFile);
            XPathNodeIterator jobIterator;
            jobIterator = myXpDoc.CreateNavigator().Select("/config/joblist/job");

            string sValue;
            while (jobIterator.MoveNext())
            {
                // name +  alle anderen Eigenschaften des Jobs
                AlreTorJob thisJob = new AlreTorJob();
                sValue = jobIterator.Current.GetAttribute("name", string.Empty);
                thisJob.Name = sValue;
                thisJob.FillFromXml(jobIterator);

                jobList.Add(thisJob);
            }

            return true;
        }
        /// <summary>
        /// Get the TransferJob with the Name JobName
        /// </summary>
        /// <param name="jobName"></param>
        /// <returns></returns>
        public AlreTorJob GetJobByName(string jobName)
        {
            foreach (AlreTorJob job in jobList)
            {
                if (job.Name == jobName)
                {
                    return job; // da isser schon
                }
            }
            return null;
        }
    }
}
