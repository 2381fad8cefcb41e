using System;
using System.Collections.Generic;
using Zallenia.Balloons;

namespace Zallenia.Brains.Replies
{
    /// <summary>
    /// A reply balloon whose links are the given actions, numbered from 0 in order.
    /// </summary>
    public static class ActionsBalloon
    {
        public static BalloonTag Make(string text, IList<BalloonAction> actions, Action<BalloonAction> onClick)
        {
            var tag = new BalloonTag(text);
            for (int i = 0; i < actions.Count; i++)
            {
                var action = actions[i];
                var link = new Link(i, action.Text);
                link.OnClick += () => onClick(action);
                tag.AddLink(link);
            }
            return tag;
        }
    }
}
