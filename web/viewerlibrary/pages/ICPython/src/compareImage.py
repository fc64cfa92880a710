"""Image compare of two page images (ICPython.aspx.cs, invokeICExe).

compareImage.py --src <source png> --tar <target png> --out <folder> --xml <xml name> --dev <deviation png name>
                --asource <aligned source png name> --atarget <aligned target png name> --cmptype <type> --debug <0|1>

Aligns the target page on the source page (a shift that lines up their printed areas, when those have the same size),
finds the regions where the two differ and writes, in the output folder:
- the aligned source and target images (--asource, --atarget);
- the deviation image (--dev): the target faded to grey, its changed pixels in red and each region framed in blue;
- the result as XML (--xml, root IMAGECOMPARE, read by getICPythonXmlToJson): the two images' names, the compared
  segment of each page ("x,y,x2,y2,width,height", the whole page), the shift, and one DIFF per region with its BOX
  ("x,y,x2,y2" in pixels of the page), POINTS (its corners), Level (High, Medium or Low by how strongly it differs),
  Ignore and Comments. ErrorStatus is 1 and ErrorMessage says why when the images can't be compared.
--cmptype gray compares brightness only; any other type compares colour. --debug 1 writes a summary to stderr.
"""
import argparse
import datetime
import os
import sys
import xml.etree.ElementTree as ET
from collections import deque

import numpy
from PIL import Image, ImageDraw

PAPER = 250        # a channel value above this is paper (white)
THRESHOLD = 48     # a pixel differs when a channel differs by more than this
MIN_CELLS = 2      # a region smaller than this many cells is noise


def content_box(pixels):
    """The box (x, y, x2, y2) of the printed (non-white) pixels, or None."""
    ink = numpy.argwhere(pixels.min(axis=2) < PAPER)
    if len(ink) == 0:
        return None
    (y, x), (y2, x2) = ink.min(axis=0), ink.max(axis=0)
    return int(x), int(y), int(x2) + 1, int(y2) + 1


def shift(pixels, dx, dy):
    """The image moved by dx, dy, with paper where nothing moved in."""
    height, width = pixels.shape[:2]
    moved = numpy.full_like(pixels, 255)
    xs, xd = (0, dx) if dx >= 0 else (-dx, 0)
    ys, yd = (0, dy) if dy >= 0 else (-dy, 0)
    w, h = width - abs(dx), height - abs(dy)
    if w > 0 and h > 0:
        moved[yd:yd + h, xd:xd + w] = pixels[ys:ys + h, xs:xs + w]
    return moved


def regions(changed, cell):
    """The boxes (x, y, x2, y2) of the connected regions of changed pixels, found on a grid of cell x cell squares."""
    height, width = changed.shape
    rows, cols = (height + cell - 1) // cell, (width + cell - 1) // cell
    padded = numpy.zeros((rows * cell, cols * cell), dtype=bool)
    padded[:height, :width] = changed
    grid = padded.reshape(rows, cell, cols, cell).any(axis=(1, 3))
    seen = numpy.zeros_like(grid)
    boxes = []
    for r, c in numpy.argwhere(grid):
        if seen[r, c]:
            continue
        seen[r, c] = True
        queue, cells = deque([(r, c)]), []
        while queue:
            y, x = queue.popleft()
            cells.append((y, x))
            for ny in (y - 1, y, y + 1):
                for nx in (x - 1, x, x + 1):
                    if 0 <= ny < rows and 0 <= nx < cols and grid[ny, nx] and not seen[ny, nx]:
                        seen[ny, nx] = True
                        queue.append((ny, nx))
        if len(cells) < MIN_CELLS:
            continue
        ys, xs = [y for y, _ in cells], [x for _, x in cells]
        boxes.append((min(xs) * cell, min(ys) * cell, min((max(xs) + 1) * cell, width), min((max(ys) + 1) * cell, height)))
    return boxes


def element(parent, name, text):
    child = ET.SubElement(parent, name)
    child.text = str(text)
    return child


def write_xml(path, fields, transformation=None, diffs=()):
    root = ET.Element("IMAGECOMPARE", version="1.0")
    for name, value in fields:
        element(root, name, value)
    if transformation is not None:
        node = ET.SubElement(root, "Transformation")
        for name, value in transformation:
            element(node, name, value)
    node = ET.SubElement(root, "DIFFS")
    for diff in diffs:
        item = ET.SubElement(node, "DIFF")
        for name, value in diff:
            element(item, name, value)
    ET.ElementTree(root).write(path, encoding="utf-8", xml_declaration=True)


def compare(args):
    source = numpy.asarray(Image.open(args.src).convert("RGB"))
    target_image = Image.open(args.tar).convert("RGB")
    height, width = source.shape[:2]
    scale = 1.0
    if target_image.size != (width, height):
        scale = width / float(target_image.size[0])
        target_image = target_image.resize((width, height))
    target = numpy.asarray(target_image)

    # the shift that lines up the printed areas, when they are of one size (else the content itself changed)
    dx = dy = 0
    src_box, tar_box = content_box(source), content_box(target)
    if src_box and tar_box and abs((src_box[2] - src_box[0]) - (tar_box[2] - tar_box[0])) <= 2 \
            and abs((src_box[3] - src_box[1]) - (tar_box[3] - tar_box[1])) <= 2:
        dx, dy = src_box[0] - tar_box[0], src_box[1] - tar_box[1]
    target = shift(target, dx, dy)

    if args.cmptype.lower() == "gray":
        delta = numpy.abs(source.mean(axis=2) - target.mean(axis=2))
    else:
        delta = numpy.abs(source.astype(numpy.int16) - target.astype(numpy.int16)).max(axis=2)
    changed = delta > THRESHOLD
    boxes = regions(changed, max(1, min(width, height) // 400))

    deviation = Image.fromarray((target.mean(axis=2) * 0.35 + 165).astype(numpy.uint8)).convert("RGB")
    pixels = numpy.array(deviation)
    pixels[changed] = (255, 0, 0)
    deviation = Image.fromarray(pixels)
    draw = ImageDraw.Draw(deviation)
    diffs = []
    for x, y, x2, y2 in boxes:
        draw.rectangle([x, y, x2 - 1, y2 - 1], outline=(0, 0, 255), width=max(2, width // 800))
        strength = float(delta[y:y2, x:x2][changed[y:y2, x:x2]].mean())
        level = "High" if strength > 160 else "Medium" if strength > 96 else "Low"
        count = int(changed[y:y2, x:x2].sum())
        diffs.append((("Ignore", "false"), ("Level", level), ("Comments", "%d pixels differ" % count),
                      ("POINTS", "%d,%d %d,%d %d,%d %d,%d" % (x, y, x2, y, x2, y2, x, y2)),
                      ("BOX", "%d,%d,%d,%d" % (x, y, x2, y2))))

    Image.fromarray(source).save(os.path.join(args.out, args.asource))
    Image.fromarray(target).save(os.path.join(args.out, args.atarget))
    deviation.save(os.path.join(args.out, args.dev))
    segment = "0,0,%d,%d,%d,%d" % (width, height, width, height)
    fields = [("SourceFile", os.path.basename(args.src)), ("TargetFile", os.path.basename(args.tar)),
              ("Timestamp", datetime.datetime.now().strftime("%Y-%m-%d %H:%M:%S")),
              ("SourceSegment", segment), ("TargetSegment", segment),
              ("TargetOffset", "%d,%d" % (dx, dy)), ("SourceOffset", "0,0"),
              ("ErrorStatus", 0), ("ErrorMessage", "")]
    transformation = [("Scale", "%.4f" % scale), ("TranslateX", dx), ("TranslateY", dy), ("RotatedAngle", 0)]
    write_xml(os.path.join(args.out, args.xml), fields, transformation, diffs)
    return len(diffs)


def main():
    parser = argparse.ArgumentParser(description="Compares two page images.")
    for name in ("src", "tar", "out", "xml", "dev", "asource", "atarget"):
        parser.add_argument("--" + name, required=True)
    parser.add_argument("--cmptype", default="")
    parser.add_argument("--debug", default="0")
    args = parser.parse_args()
    try:
        count = compare(args)
        if args.debug == "1":
            sys.stderr.write("compareImage: %s / %s: %d regions differ\n" % (args.src, args.tar, count))
        return 0
    except Exception as error:  # the caller reads the XML: it says why
        write_xml(os.path.join(args.out, args.xml),
                  [("SourceFile", os.path.basename(args.src)), ("TargetFile", os.path.basename(args.tar)),
                   ("ErrorStatus", 1), ("ErrorMessage", "%s: %s" % (type(error).__name__, error))])
        sys.stderr.write("compareImage: %s\n" % error)
        return 1


if __name__ == "__main__":
    sys.exit(main())
