// Part of the Annotationeer stand-in (a stand-in for the Annotationeer saver component, which can't be had here), not
// product code: the annotation objects that viewerAnnotations.aspx.cs fills from the viewer's JSON and hands to
// AnnotationeerSaver.process. Coordinates are those of the viewer's page image (PageWidth x PageHeight pixels, origin top
// left); the saver scales them to the PDF page.
using System;
using System.Collections;

namespace Annotationeer.Tool
{
    /// <summary>One annotation of a page.</summary>
    public class Annotation
    {
        // The kinds this stand-in draws (its own numbering: the viewer's JSON names the kind by number).
        public const int TYPE_BOX = 1;
        public const int TYPE_CIRCLE = 2;
        public const int TYPE_FREE_DRAW = 3;
        public const int TYPE_TEXT = 4;
        public const int TYPE_NOTE = 5;
        public const int TYPE_TEXT_HIGHLIGHT = 6;
        public const int TYPE_TEXT_UNDERLINE = 7;
        public const int TYPE_TEXT_STRIKE_THROUGH = 8;
        public const int TYPE_MEASUREMENT_DISTANCE = 9;

        public int AnnotationType { get; set; }
        public long Id { get; set; }
        public long DocId { get; set; }
        /// <summary>The page, from 0.</summary>
        public int PageIndex { get; set; }
        public int PageWidth { get; set; }
        public int PageHeight { get; set; }
        public int MeasurementType { get; set; }
        public string Text { get; set; }
        public int FontSize { get; set; }
        public string Font { get; set; }
        /// <summary>The line and text colour: #rgb, #rrggbb, rgb(…), rgba(…) or a colour name.</summary>
        public string Color { get; set; }
        /// <summary>The fill colour, as Color; empty or "transparent" for none.</summary>
        public string BackgroundColor { get; set; }
        /// <summary>The note's icon: a file name (or URL ending in one) in the saver's image folder.</summary>
        public string Icon { get; set; }
        public int ReadOnly { get; set; }
        public float OrigX { get; set; }
        public float OrigY { get; set; }
        public float OrigW { get; set; }
        public float OrigH { get; set; }
        /// <summary>DrawingPosition items: the points of a free drawing or a distance.</summary>
        public ArrayList DrawingPositions { get; set; }
        /// <summary>HighlightTextRect items: the text runs that a text highlight, underline or strike-through marks.</summary>
        public ArrayList HighlightTextRects { get; set; }
        /// <summary>Comment items: the annotation's comment thread.</summary>
        public ArrayList Comments { get; set; }
    }

    /// <summary>A point of an annotation.</summary>
    public class DrawingPosition
    {
        public long Id { get; set; }
        public long AnnotationId { get; set; }
        public float OrigX { get; set; }
        public float OrigY { get; set; }
    }

    /// <summary>A run of text that a text annotation marks.</summary>
    public class HighlightTextRect
    {
        public long Id { get; set; }
        public long AnnotationId { get; set; }
        public int DomRotateAngle { get; set; }
        public float OrigLeft { get; set; }
        public float OrigTop { get; set; }
        public float OrigWidth { get; set; }
        public float OrigHeight { get; set; }
    }

    /// <summary>A comment on an annotation.</summary>
    public class Comment
    {
        public long Id { get; set; }
        public long AnnotationId { get; set; }
        public long ParentId { get; set; }
        public string CommentText { get; set; }
        public string Username { get; set; }
        public DateTime DateCreated { get; set; }
    }
}
