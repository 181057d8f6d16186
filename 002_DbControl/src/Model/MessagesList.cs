using System.Collections.Generic;

namespace DbControl.Model
{
    /// <summary>
    /// Hands out stored messages one at a time in insertion order; messages added later are picked
    /// up on the next calls.
    /// </summary>
    public class MessagesList
    {
        private List<string> Messages;
        /// <summary>
        /// startIdx is the index of the next message not yet returned.
        /// </summary>
        private int startIdx;
        private int endIdx;

        public MessagesList()
        {
            Messages = new List<string>();
            startIdx = 0;
        }

        /// <summary>
        /// MessageList is being used as a list with a shared pointer between different objects (different classes).
        /// Thus, if you add a message by calling this method, the message will be automatically added to the error log window.
        /// </summary>
        /// <param name="msg">The message that should be added.</param>
        public void AddMessageToList(string msg)
        {
            Messages.Add(msg);
        }

        /// <summary>
        /// On each call, IterateList() will return the next message in the list. 
        /// If all messages are send once to a stream, it will return an empty string on the following calls.
        /// </summary>
        public string IterateList()
        {
            //if we changed collection length (i.e. added a new message we need to update);
            string toReturn = "";

            // Reread on each call so messages added since the last call are included.
            endIdx = Messages.Count;
            if (startIdx < endIdx)
            {
                int id = startIdx;
                startIdx++;
                toReturn = Messages[id];
            }
            // An empty string means nothing new yet; an empty message added to the list looks the
            // same to the caller.
            return toReturn;
        }
    }
}
