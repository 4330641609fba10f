/*
 * Maps gift package string keys to int values, plus a refreshMail flag.
 */
using System.Collections.Generic;

namespace ServerObjects
{
  public class GiftPackageData
  {
    public Dictionary<string, int> giftPackages;
    public bool refreshMail;
  }
}
