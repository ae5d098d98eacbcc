/*
 * Enums for a display's role (PFD or MFD) and the active COM radio.
 */
using System.Windows;
using System.Windows.Media.Animation;

namespace RenneRia;

public enum DisplayRole { PFD, MFD }

public enum ActiveCom { Unknown, Com1, Com2 }
