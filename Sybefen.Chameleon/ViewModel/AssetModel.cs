/*
 * Sorts a graphic's caret-prefixed Text, Image and ChangerText objects into two DynamicTag lists,
 * each tag named without the leading caret. Names matching the now/next, countdown, channel, time
 * and date patterns go to Implicits, and all others go to Explicits. HasNext and HasCountDown
 * record whether any now/next or countdown tag was found.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NormeVex.ViewModel;
using Sybefen.GraphicSDK;

namespace Sybefen.Chameleon.ViewModel
{
	class AssetModel : ModelBase
	{
		public AssetModel(IGraphic graphic)
		{
			Name = graphic.Name;
			HasCountDown = false;
			HasNext = false;
			Explicits = new List<DynamicTag>();
			Implicits = new List<DynamicTag>();

			foreach (var graphicObject in graphic.Objects)
            {
                if (graphicObject.Type == ObjectType.Text || graphicObject.Type == ObjectType.Image || graphicObject.Type == ObjectType.ChangerText)
                {
                    // Lowercasing makes every pattern check below case-insensitive, and the stored
                    // names are lowercase too; for example '^Clone3.Now.Image' is stored as
                    // 'clone3.now.image'.
                    var objName = graphicObject.Name.ToLower();
                    // A lone '^' is skipped. The branches are tested in order and the first match
                    // wins, so '^countdown.next.text' counts as now/next, not as countdown.
                    if (objName.StartsWith("^") && objName.Length > 1)
                    {
                        //Now -> ^Now.Text or ^Clone3.Now.Image
                        //Next -> ^Next[1].Text or ^4LB2.Next.Image
                        if (objName.StartsWith("^now.") || objName.StartsWith("^next.") || objName.StartsWith("^next[") || objName.Contains(".now.") || objName.Contains(".next.") || objName.Contains(".next["))
                        {
                            var tag = new DynamicTag();
                            tag.Name = objName.Remove(0, 1);
                            // True for Text and ChangerText, false for Image.
                            tag.IsText = graphicObject.Type == ObjectType.Text || graphicObject.Type == ObjectType.ChangerText;

                            Implicits.Add(tag);
                            HasNext = true;
                        }
                        // Countdown -> ^Countdown(TBD).Text
                        else if (objName.StartsWith("^countdown"))
                        {
                            var tag = new DynamicTag();
                            tag.Name = objName.Remove(0, 1);
                            tag.IsText = true; //this is always text

                            Implicits.Add(tag);
                            HasCountDown = true;
                        }
                        //Channel -> ^Channel
                        else if (objName == "^channel" || objName.EndsWith(".channel"))
                        {
                            // EndsWith also catches qualified names such as '^clone.channel'.
                            var tag = new DynamicTag();
                            tag.Name = objName.Remove(0, 1);
                            tag.IsText = graphicObject.Type == ObjectType.Text || graphicObject.Type == ObjectType.ChangerText;

                            Implicits.Add(tag);
                        }

                        // Time -> ^Time(TBD)
                        else if (objName.StartsWith("^time"))
                        {
                            var tag = new DynamicTag();
                            tag.Name = objName.Remove(0, 1);
                            tag.IsText = true; //this is always text

                            Implicits.Add(tag);
                        }

                        // Date -> ^Date(TBD)
                        else if (objName.StartsWith("^date"))
                        {
                            var tag = new DynamicTag();
                            tag.Name = objName.Remove(0, 1);
                            tag.IsText = true; //this is always text

                            Implicits.Add(tag);
                        }
                        else
                        {
                            // Any remaining caret name, e.g. '^score.text', becomes an explicit
                            // tag 'score.text' and leaves HasNext and HasCountDown unchanged.
                            var tag = new DynamicTag();
                            tag.Name = objName.Remove(0, 1);
                            tag.IsText = graphicObject.Type == ObjectType.Text || graphicObject.Type == ObjectType.ChangerText;

                            Explicits.Add(tag);
                        }
                    }
                }
            }
		}

        public string Name { get; set; }
        /// <summary>
        /// Plain auto-properties: the constructor sets them, and they raise no change notification.
        /// </summary>
        public bool HasCountDown { get; set; }
        public bool HasNext { get; set; }
        public List<DynamicTag> Explicits { get; set; }
        public List<DynamicTag> Implicits { get; set; }

        public class DynamicTag
        {
            /// <summary>
            /// Starts with an empty name and as text; the constructor scan overwrites both.
            /// </summary>
            public DynamicTag()
            {
                Name = string.Empty;
                IsText = true;
            }

            public string Name { get; set; }
            public bool IsText { get; set; }
        }
	}
}
