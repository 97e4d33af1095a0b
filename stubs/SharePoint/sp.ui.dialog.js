// Plain stand-in for SharePoint's dialog script (SP.UI.ModalDialog, SP.SOD): a modal box that
// shows options.title and options.html, which is what the calendar's popup calls.
var SP = SP || {};
SP.SOD = { executeFunc: function (file, name, callback) { if (callback) callback(); } };
SP.UI = {
    $create_DialogOptions: function () { return {}; },
    ModalDialog: {
        showModalDialog: function (options) {
            var box = document.createElement('div');
            box.className = 'ms-dlgContent';
            box.setAttribute('role', 'dialog');
            box.style.cssText = 'position:fixed;top:15%;left:25%;width:50%;background:#fff;border:1px solid #666;box-shadow:0 4px 16px #888;z-index:1000;font:10pt sans-serif';
            var title = document.createElement('div');
            title.className = 'ms-dlgTitle';
            title.style.cssText = 'background:#eee;padding:8px;font-weight:bold';
            title.appendChild(document.createTextNode(options.title || ''));
            var close = document.createElement('a');
            close.href = '#';
            close.style.cssText = 'float:right';
            close.appendChild(document.createTextNode('X'));
            close.onclick = function () { document.body.removeChild(box); return false; };
            title.appendChild(close);
            box.appendChild(title);
            if (options.html) box.appendChild(options.html);
            document.body.appendChild(box);
        }
    }
};
