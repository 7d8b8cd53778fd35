/*
 * Names the text styles a message can take, from plain text through emphasis to code-block
 * formats.
 */
using UnityEngine;
using EvleRel.Discord;
using System;

namespace EvleRel.Discord {
    
    // Enum representing markdown styles
    public enum MarkdownStyles {
        None,
        Bold,
        Italics,
        BoldItalics,
        Yaml,
        Css,
        Ini,
        Json,
        Diff1,
        Diff2,
        Fix
    }
}
