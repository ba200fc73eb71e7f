namespace PenPusher.Hub
{
    using System;
    using System.Collections;
    using System.Collections.Generic;

    /// <summary>
    /// The hub's split text: form groups separated by ';', the page locators of a group by '|'.
    /// A group that starts with '?' lists the pages that matched no form.
    /// </summary>
    public class SplitResult : IEnumerable<string[]>
    {
        private readonly List<string[]> forms = new List<string[]>();

        public SplitResult(string splitText)
        {
            this.Unknown = new string[0];
            foreach (string group in splitText.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
            {
                if (group.StartsWith("?"))
                {
                    this.Unknown = group.Substring(1).Split(new[] { '|' }, StringSplitOptions.RemoveEmptyEntries);
                }
                else
                {
                    this.forms.Add(group.Split('|'));
                }
            }
        }

        public int Count
        {
            get { return this.forms.Count; }
        }

        public string[] Unknown { get; private set; }

        public IEnumerator<string[]> GetEnumerator()
        {
            return this.forms.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }
    }
}
