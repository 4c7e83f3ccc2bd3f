/*
 * Wraps a single ChangeContent value in a mutable holder whose Data property reads and replaces
 * the stored reference.
 */
namespace Bureau
{
    public class ChangeContentObj
    {
        private ChangeContent data;

        public ChangeContent Data
        {
            get
            {
                return data;
            }
            set { data = value; }
        }

        public ChangeContentObj(ChangeContent data)
        {
            this.data = data;
        }
    }
}
