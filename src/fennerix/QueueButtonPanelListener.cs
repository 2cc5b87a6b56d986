/*
 * Lets a QueueButtonPanel read and set the queue height kept by its listener.
 */
namespace fennerix
{
	internal interface QueueButtonPanelListener
	{
		int GetQueueHeight(QueueButtonPanel sender);
		void SetQueueHeight(QueueButtonPanel sender, int height);
	}
}
