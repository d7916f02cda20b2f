/*
 * Holds one podcast service task's channel, episodes and progress state, and pushes a combined
 * percentage to the device operator each time the current task progress changes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Evvinor.Interface.Multimedia.Podcast;

namespace Evvinor.Plugin.DevicePodcast
{
    public class PodcastServiceDownloadInfo
    {
        public PodcastServiceDownloadInfo(DeviceOp.DeviceOperatorBase deviceOp)
        {
            this.DeviceOperator = deviceOp;
        }
        private DeviceOp.DeviceOperatorBase DeviceOperator { get; set; }
        public SendPodcastChannel ChannelInfo { get; set; }
        public List<PodcastEpisodeItem> Episodes { get; set; }
        public List<PodcastEpisodeItem> EpisodesForXML { get; set; }
        public int TaskIndexForService { get; set; }
        public PodcastChannelInfo ChannelInfoFeedCompleted { get; set; }

        public bool IsTransferToDevice { get; set; }
        public int TransferedCount { get; set; }

        private int MaxProgress = 100;
        private int currentTaskProgress;
        public int CurrentProgress;

        /// <summary>
        /// Downloading fills 0 to 50 and transferring fills 50 to 100, using integer maths where N
        /// is EpisodesForXML.Count. Example: with N=4, 3 episodes left and task progress 50,
        /// 1*100/8=12 plus 50/8=6 gives 18. In the transfer phase with 2 episodes transferred and
        /// task progress 40, 50+25+5 gives 80. An empty EpisodesForXML makes the setter divide by
        /// zero.
        /// </summary>
        public int CurrentTaskProgress
        {
            get
            {
                return currentTaskProgress;
            }
            set
            {
                currentTaskProgress = value;
                if (!IsTransferToDevice)
                {
                    CurrentProgress = (EpisodesForXML.Count - Episodes.Count) * MaxProgress / (EpisodesForXML.Count * 2)
                           + currentTaskProgress / (EpisodesForXML.Count * 2);
                }
                else
                {
                    CurrentProgress = MaxProgress / 2 + TransferedCount * MaxProgress / (EpisodesForXML.Count * 2)
                           + currentTaskProgress / (EpisodesForXML.Count * 2);
                }
                // Each set reports the recomputed value to the operator under this task's index.
                DeviceOperator.SetTaskProgress(TaskIndexForService, CurrentProgress);
            }
        }

        
    }
}
