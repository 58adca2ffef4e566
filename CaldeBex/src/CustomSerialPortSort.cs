/*
 * Orders objects by the number that follows "(COM" in their string form, for use with non-generic
 * sorts such as ArrayList.Sort; any failure to parse makes the pair compare equal.
 */
using System;
using System.IO.Ports;
using System.Collections;

class CustomSerialPortSort : IComparer
                {
                    public int Compare(Object x, Object y)
                    {
                        try
                        {
                            int tempX = x.ToString().IndexOf("(COM");
                            char[] cNums = { '0', '1', '2', '3', '4', '5', '6', '7', '8', '9' };
                            int lastIndexX = x.ToString().LastIndexOfAny(cNums);
                            // For "USB Serial (COM12)", the digits start four characters after
                            // "(COM" and the last digit sits at tempX + 5, so the length 5 - 3 = 2
                            // reads "12".
                            int intX = Convert.ToInt32(x.ToString().Substring(tempX + 4, (lastIndexX - tempX - 3)));
                            int tempY = y.ToString().IndexOf("(COM");
                            char[] cNumsY = { '0', '1', '2', '3', '4', '5', '6', '7', '8', '9' };
                            int lastIndexY = y.ToString().LastIndexOfAny(cNumsY);
                            int intY = Convert.ToInt32(y.ToString().Substring(tempY + 4, (lastIndexY - tempY - 3)));
                            if (intX < intY) return -1;
                            else if (intX > intY) return 1;
                            else return 0;
                        }
                        catch (Exception)
                        {
                        }
                        // Reached when either value cannot be parsed, so that item compares equal
                        // to the other.
                        return 0;
                    }
                }
