/*
 * Books conference calls by driving a web form over HTTP. Login posts credentials and keeps the
 * session cookies. CreateConference then submits the booking form, reads a validation key from the
 * reply, posts the form again with it, and scrapes the room, pin and phone numbers from the final
 * page. All requests share one cookie jar, so Login must succeed on the same instance first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Configuration;

namespace Telmex
{
    public class TelmexService
    {
        private const string ApiBaseUrl = "http://simon.telmex.net.ar/";
        private const string ApiLoginUrl = "index.php";
        private const string ApiCreateRoomUrl = "meeting/admin3.php";


        /// <summary>
        /// Session state shared by every request of this instance; any cookie in it counts as
        /// logged in.
        /// </summary>
        private CookieContainer cookieJar = new CookieContainer();

        public bool Login(){
            var clientSection = ConfigurationManager.GetSection("telmex") as TelmexConfigurationSection;

            // Returns false without a request when the "telmex" section is missing; blank
            // credentials still throw from the overload.
            return clientSection != null && Login(clientSection.ApiUsername, clientSection.ApiSecret);
        }

        public bool Login(string username, string secret)
        {
          if (String.IsNullOrWhiteSpace(username))
            throw new ArgumentException("username");

          if (String.IsNullOrWhiteSpace(secret))
            throw new ArgumentException("secret");

          var request = WebRequest.Create(ApiBaseUrl + ApiLoginUrl) as HttpWebRequest;

          var parameters = new Dictionary<string, string>();
          parameters.Add("user", username);
          parameters.Add("passwd", secret);
          parameters.Add("Submit", "Aceptar");

          request.CookieContainer = cookieJar;

          var response = request.Post(parameters);
          response.Close();

          // Success is judged only by whether the server set any cookie, not by the reply body.
          return request.CookieContainer.Count > 0;
        }

        public bool IsLoggedIn
        {
          get
          {
            return cookieJar.Count > 0;
          }
        }

        public Conference CreateConference(Conference conference)
        {
          var clientSection = ConfigurationManager.GetSection("telmex") as TelmexConfigurationSection;
          // Convert.ToInt32 rounds total minutes to the nearest whole number; owner id and email
          // come from configuration.
          return CreateConference(conference.StartsOn, Convert.ToInt32(conference.Duration.TotalMinutes), conference.Participants, conference.Name, clientSection.DefaultResponsibleId, clientSection.DefaultResponsibleEmail);
        }

        public Conference CreateConference(DateTime start, int duration, int participants, string description, string responsibleId, string responsibleEmail)
        {
         if (duration < 1)
                throw new ArgumentOutOfRangeException("duration");


            if (participants < 2)
                throw new ArgumentOutOfRangeException("participants");

            if (string.IsNullOrWhiteSpace(description))
                throw new ArgumentException("description");

            if (!IsLoggedIn)
                throw new InvalidOperationException("Service not logged in.");
            
            // Rounds up to the next multiple of 30 minutes: 45 becomes 45 - 15 + 30 = 60, while 60
            // stays 60.
            duration = duration - (duration % 30) + ((duration % 30) > 0 ? 30 : 0);
            var request = WebRequest.Create(ApiBaseUrl + ApiCreateRoomUrl) as HttpWebRequest;

            var parameters = new Dictionary<string, string>();
            parameters.Add("descripcion_c", description);
            parameters.Add("x_dia_c", start.Day.ToString());
            parameters.Add("x_mes_c", start.Month.ToString());
            parameters.Add("x_ano_c", start.Year.ToString());
            parameters.Add("x_hora_c", start.ToString("HH:mm"));
            parameters.Add("participantes_c", participants.ToString());
            // Sent as hours and minutes, so 90 minutes posts 01:30.
            parameters.Add("duracion_c", new TimeSpan(0, duration, 0).ToString("hh\\:mm"));
            parameters.Add("responsable_c", responsibleId);
            parameters.Add("Submit", "Crear");

            request.CookieContainer = cookieJar;

            var response = request.Post(parameters);
            var data = response.ReadString();

            if (!data.Contains("clave_temp"))
                throw new InvalidOperationException("No validation key received.");

            // The key is the six characters starting 21 past the start of the marker text.
            var token = data.Substring(data.IndexOf("clave_temp") + 21, 6);

            var request2 = WebRequest.Create(ApiBaseUrl + ApiCreateRoomUrl) as HttpWebRequest;
            // The second post reuses the first form's fields, adding the owner email and the key
            // under two names and switching Submit from Crear to Validar.
            parameters.Add("responsable_mail", responsibleEmail);
            parameters.Remove("Submit");
            parameters.Add("Submit", "Validar");
            parameters.Add("validacion", token);
            parameters.Add("clave_temp", token);

            request2.CookieContainer = cookieJar;

            var response2 = request2.Post(parameters);
            var data2 = response2.ReadString();

            if (!data2.Contains("El numero de sala correspondiente es:"))
                throw new InvalidOperationException("Conference not created.");

            var newConference = new Conference();
            // Each value is cut at a fixed offset past its label: 37 is this label's exact length,
            // so the room is the three characters right after it, and the pin likewise follows its
            // 43-character label.
            newConference.Room = data2.Substring(data2.IndexOf("El numero de sala correspondiente es:") + 37, 3);
            newConference.Pin = data2.Substring(data2.IndexOf("La clave para ingresar a la conferencia es:") + 43, 5);

            // These offsets run one character past their labels, which are 35 and 13 characters
            // long, before taking 12 and 14 characters.
            newConference.LocalCallPhone = data2.Substring(data2.IndexOf("El numero de acceso al servicio es:") + 36, 12);
            newConference.RemoteCallPhone = data2.Substring(data2.IndexOf("(ARGENTINA) o") + 14, 14);

            // The returned conference carries the rounded duration, not the one requested.
            newConference.Duration = new TimeSpan(0, duration, 0);
            newConference.Name = description;
            newConference.Participants = participants;
            newConference.StartsOn = start;

            return newConference;
        }
    }
}
