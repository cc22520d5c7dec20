/*
 * Job state nested in SDProgress; each new SDProgress starts with its own instance.
 */
namespace OTK3.ai {
    internal class SDState {
        public bool skipped;
        public bool interrupted;
        public string job;
        public int job_count;
        public string job_timestamp;
        public int job_no;
        public int sampling_step;
        public int sampling_steps;
    }
}
