using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using BureauServer.BusinessObjects;
using Util.DataTypeExtension;
using Util.Diagnostics;
using WPFUtil;
using WPFUtil.Message;

namespace Bureau.BureauUtil
{
    /// <summary>
    /// Sends an SMS through the online portal's SMS service for the logged-in user. Counts the
    /// message as the service bills it: the GSM 7-bit alphabet, where the extension characters take
    /// two places, 160 places in one message and 153 in each part of a longer one.
    /// </summary>
    public class SendSMSHandler : OnlineUtil
    {
        public const int MaxNumberOfMessages = 6;
        private const int SingleMessageLength = 160;
        private const int PartLength = 153;
        private const int MaxAlphanumericSenderLength = 11;

        private const string GsmBasic = "@£$¥èéùìòÇ\nØø\rÅåΔ_ΦΓΛΩΠΨΣΘΞÆæßÉ !\"#¤%&'()*+,-./0123456789:;<=>?¡ABCDEFGHIJKLMNOPQRSTUVWXYZÄÖÑÜ§¿abcdefghijklmnopqrstuvwxyzäöñüà";
        private const string GsmExtension = "^{}\\[~]|€\f";

        /// <summary>
        /// The names the message may be sent from: the user's work mobile and the bureau's name
        /// (shortened to what an SMS sender can hold).
        /// </summary>
        public string[] Senders { get; private set; }

        /// <summary>
        /// True when the portal can be reached and the user has a sender to send from; otherwise
        /// says why not.
        /// </summary>
        public bool InitSMS()
        {
            if (!OnlineAccessible())
            {
                ShowConnectErrorMessage(string.Empty);
                return false;
            }
            if (App.CurrentSession.ProgramUser.EmailWork.IsEmpty())
            {
                Message.Error("Du måste ha en e-postadress i arbetet för att kunna skicka SMS.");
                return false;
            }

            List<string> senders = new List<string>();
            if (!App.CurrentSession.ProgramUser.PhoneMobileWork.IsEmpty())
                senders.Add(App.CurrentSession.ProgramUser.PhoneMobileWork);
            string bureauName = new string((App.CurrentSession.Bureau.Name ?? string.Empty).Where(char.IsLetterOrDigit).ToArray());
            if (bureauName.Length > 0)
                senders.Add(bureauName.Substring(0, Math.Min(bureauName.Length, MaxAlphanumericSenderLength)));
            if (senders.Count == 0)
            {
                Message.Error("Det finns ingen avsändare att skicka SMS från. Ange ett mobilnummer i arbetet eller ett namn på byrån.");
                return false;
            }
            Senders = senders.ToArray();
            return true;
        }

        public static int CalculateMessageCharacters(string text)
        {
            if (string.IsNullOrEmpty(text))
                return 0;
            return text.Sum(c => GsmExtension.IndexOf(c) >= 0 ? 2 : 1);
        }

        public static int CalculateMessageParts(string text)
        {
            int characters = CalculateMessageCharacters(text);
            if (characters == 0)
                return 0;
            if (characters <= SingleMessageLength)
                return 1;
            return (characters + PartLength - 1) / PartLength;
        }

        public static bool MessageCharactersAreValid(string text)
        {
            return text != null && text.All(c => GsmBasic.IndexOf(c) >= 0 || GsmExtension.IndexOf(c) >= 0);
        }

        /// <summary>
        /// Sends the message to every receiver. A failure is shown and ends the user's action, so
        /// nothing is recorded as sent.
        /// </summary>
        public void SendSMS(string[] receivers, string sender, string text)
        {
            bool resetPassword = false;
            string email = App.CurrentSession.ProgramUser.EmailWork;
            while (true)
            {
                string password = GetPassword(email, resetPassword);
                if (password.IsEmpty())
                    throw new AbortUserActionException("SendSMS: no password.");

                Galbemex.Online.Comm.Sms.SendSmsRequest request = new Galbemex.Online.Comm.Sms.SendSmsRequest();
                request.UserName = email;
                request.Password = password;
                request.CompanyId = App.CurrentSession.Bureau.OnlineBureauGuid ?? Guid.Empty;
                request.Sender = sender;
                request.Receivers = receivers;
                request.Message = text;
                try
                {
                    new Galbemex.Online.Comm.Sms.SmsService().SendSms(request);
                    return;
                }
                catch (WebException we)
                {
                    Trace.Write("SendSMS: " + we.Message);
                    ShowConnectErrorMessage(we.Message);
                }
                catch (Exception e)
                {
                    VOStatus status = GetErrorCodeFromSoapFault(e.ToString());
                    if (status == VOStatus.AuthenticationError)
                    {
                        resetPassword = true;
                        continue;
                    }
                    Message.Error(GetSoapFaultErrorText(status));
                }
                throw new AbortUserActionException("SendSMS: the message was not sent.");
            }
        }
    }
}
