/*
 * Dialog contract to show, change or hide a message, optionally with a cancel handler.
 */
using System;

namespace ZalnoTec.Dependencias
{
    public interface iDialog
    {
        void showMessage(String title, String message, EventHandler onCancel);
        void changeMessage(String message);
        void showMessage(String title, String message);
        void showMessage();
        void hideMessage();
    }
}
