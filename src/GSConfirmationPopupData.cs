/*
 * Holds the texts, colours and flags for a confirmation popup. Localized strings and colours are
 * produced on each property read, and the flags are exposed as booleans.
 */
using System;
using Core;
using Newtonsoft.Json;
using UnityEngine;

[Serializable]
public class GSConfirmationPopupData : GSStaticData<GSConfirmationPopupData>
{
    /// <summary>
    /// Both flags are stored as ints, and only the value 1 reads as true. Any other value,
    /// including 2, reads as false.
    /// </summary>
    [JsonProperty("hideCancelButton")]      private int m_HideCancelButton = 0;
    [JsonProperty("resizePopup")]           private int m_ResizePopup = 0;

    [JsonProperty("headerLoc")]             private string  m_HeaderLoc = string.Empty;
    [JsonProperty("headerColor")]           private string  m_HeaderColor = string.Empty;  
    [JsonProperty("descriptionLoc")]        private string  m_DescriptionLoc = string.Empty;
    [JsonProperty("cancelButtonLoc")]       private string  m_CancelButtonLoc = string.Empty;
    [JsonProperty("cancelButtonColor")]     private string  m_CancelButtonColor = string.Empty;
    [JsonProperty("confirmButtonLoc")]      private string  m_ConfirmButtonLoc = string.Empty;
    [JsonProperty("confirmButtonColor")]    private string  m_ConfirmButtonColor = string.Empty;
    
    [JsonIgnore]    public string   LocalizedHeaderText         { get { return LocUtil.Localize(m_HeaderLoc); } }
    /// <summary>
    /// The hex string is parsed again on every read, so callers using it often may want to keep the
    /// result.
    /// </summary>
    [JsonIgnore]    public Color    HeaderColor                 { get { return ColorConstants.FromHex(m_HeaderColor); } }
    /// <summary>
    /// Unlike the header and button texts, the description is returned as its key and is not
    /// localized here.
    /// </summary>
    [JsonIgnore]    public string   DescriptionLoc              { get { return m_DescriptionLoc; } }    
    [JsonIgnore]    public string   LocalizedCancelButtonText   { get { return LocUtil.Localize(m_CancelButtonLoc); } }
    [JsonIgnore]    public Color    CancelButtonColor           { get { return ColorConstants.FromHex(m_CancelButtonColor); } }
    [JsonIgnore]    public string   LocalizedConfirmButtonText  { get { return LocUtil.Localize(m_ConfirmButtonLoc); } }
    [JsonIgnore]    public Color    ConfirmButtonColor          { get { return ColorConstants.FromHex(m_ConfirmButtonColor); } }
    [JsonIgnore]    public bool     HideCancelButton            { get { return m_HideCancelButton == 1; } }
    [JsonIgnore]    public bool     ResizePopup                 { get { return m_ResizePopup == 1; } }
}
