// The Velnelor Desktop page: reads data through the app's uiFacade bridge and defines the global
// functions the app calls (Core/UI/UIPresenter.cs and the Mac drag and drop code).
'use strict';

var pending = {};
var nextCallbackId = 0;

// Calls a bridge method by its camelCase name and resolves with the parsed result.
// Windows: the WebView2 host object (PascalCase names, async proxies returning JSON strings).
// Mac: the injected uiFacade (camelCase names, synchronous over prompt()), or a webkit message
// handler whose reply comes back through velnelorBridge.dispatchCallback.
function bridge(name) {
  var args = Array.prototype.slice.call(arguments, 1);
  var webview = window.chrome && window.chrome.webview;
  var handlers = window.webkit && window.webkit.messageHandlers;
  return new Promise(function (resolve, reject) {
    if (webview && webview.hostObjects) {
      var host = webview.hostObjects.uiFacade;
      resolve(host[name.charAt(0).toUpperCase() + name.slice(1)](...args));
    } else if (window.uiFacade) {
      // The Mac exports have no refreshBookmarks; there it is a runCommand operation.
      var method = window.uiFacade[name];
      resolve(method ? method.apply(window.uiFacade, args) : window.uiFacade.runCommand(name, '', ''));
    } else if (handlers && handlers.uiFacade) {
      var id = String(++nextCallbackId);
      pending[id] = { resolve: resolve, reject: reject };
      handlers.uiFacade.postMessage(JSON.stringify({ objectName: 'uiFacade', methodName: name, parameters: args, callbackId: id }));
    } else {
      reject(new Error('Not connected to the app'));
    }
  }).then(parse);
}

function parse(value) {
  if (typeof value !== 'string' || value === '') {
    return value;
  }
  try {
    return JSON.parse(value);
  } catch (e) {
    return value; // e.g. getLastBrowsedLocation returns the stored text as it is
  }
}

function run(operation, uri, actionedFrom) {
  return bridge('runCommand', operation, uri || '', actionedFrom || '').catch(showError);
}

window.velnelorBridge = window.velnelorBridge || {};
window.velnelorBridge.dispatchCallback = function (message) {
  var call = pending[message.callbackId];
  if (!call) {
    return;
  }
  delete pending[message.callbackId];
  if (message.success) {
    call.resolve(message.result);
  } else {
    call.reject(new Error(message.error || 'The app could not run the call'));
  }
};

// ---- helpers ----

function $(id) {
  return document.getElementById(id);
}

function el(tag, text, className) {
  var node = document.createElement(tag);
  if (text) {
    node.textContent = text;
  }
  if (className) {
    node.className = className;
  }
  return node;
}

function button(text, onClick) {
  var node = el('button', text);
  node.addEventListener('click', onClick);
  return node;
}

function sameUri(a, b) {
  if (a === b) {
    return true;
  }
  try {
    return decodeURI(a) === decodeURI(b);
  } catch (e) {
    return false;
  }
}

function rowsFor(uri) {
  return Array.prototype.filter.call(document.querySelectorAll('li[data-uri]'), function (li) {
    return sameUri(li.dataset.uri, uri);
  });
}

function notify(text, actions) {
  $('notice-text').textContent = text;
  var box = $('notice-actions');
  box.textContent = '';
  (actions || []).forEach(function (a) {
    box.appendChild(button(a[0], function () {
      $('notice').hidden = true;
      a[1]();
    }));
  });
  $('notice').hidden = false;
}

function showError(error) {
  notify((error && error.message) || String(error));
}

function showTab(name, keepFolder) {
  document.querySelectorAll('main > section').forEach(function (section) {
    section.hidden = section.id !== 'tab-' + name;
  });
  document.querySelectorAll('nav button').forEach(function (b) {
    b.classList.toggle('active', b.dataset.tab === name);
  });
  if (name === 'settings') {
    loadSettings();
  }
  if (name === 'browse' && !current && !keepFolder) {
    var request = ++navigation;
    bridge('getLastBrowsedLocation').then(function (location) {
      if (request !== navigation) {
        return;
      }
      if (typeof location === 'string' && /^https?:/.test(location)) {
        openFolder(location);
      } else {
        loadWorkspaces();
      }
    }).catch(showError);
  }
}

// ---- documents ----

function docRow(d, from) {
  var li = el('li', '', 'doc' + (d.isLocked ? ' locked' : '') + (d.isDeletedOnServer ? ' deleted' : ''));
  li.dataset.uri = d.selfUri;
  li.dataset.from = from;
  li.appendChild(el('span', d.title || d.contentFileName || d.selfUri, 'title'));
  var details = [d.extension, d.workspace, d.lastUpdated && 'updated ' + d.lastUpdated, d.sizeString].filter(Boolean);
  li.appendChild(el('span', details.join(' \u00b7 '), 'details'));
  var flags = [];
  if (d.isLocked) {
    flags.push(d.lockOwnerName ? 'Locked by ' + d.lockOwnerName : 'Locked');
  }
  if (d.isOffline) {
    flags.push('Bookmarked');
  }
  if (d.isViewerOnlineOnly) {
    flags.push('Online only');
  }
  if (d.isDeletedOnServer) {
    flags.push('Deleted on server');
  }
  if (d.trafficDirectionText) {
    flags.push(d.trafficDirectionText);
  }
  li.appendChild(el('span', flags.join(', '), 'flags'));

  var actions = el('span', '', 'actions');
  function add(text, operation, uri) {
    var b = el('button', text);
    b.dataset.op = operation;
    b.dataset.uri = uri || d.selfUri;
    b.dataset.from = from;
    actions.appendChild(b);
  }
  if (!d.isDeletedOnServer && !d.isViewerOnlineOnly) {
    add('Open', 'openRead');
    if (!d.isReadOnly) {
      add('Edit', 'openEdit');
    }
  }
  if (d.webLink) {
    add('Open on web', 'openWeb', d.webLink);
  } else {
    add('Open on web', 'openDocumentOnWeb');
  }
  if (d.canLock) {
    add('Lock', 'sendLock');
  }
  if (d.canUnlock) {
    add('Unlock', 'sendUnLock');
  }
  if (d.isOffline) {
    add('Remove bookmark', 'sendOfflineRemove');
  } else if (d.canBeOffline) {
    add('Bookmark', 'sendOfflineAdd');
  }
  if (from === 'recent') {
    add('Remove from recent', 'sendRecentRemove');
  }
  li.appendChild(actions);
  return li;
}

function renderDocs(list, docs, from, empty) {
  list.textContent = '';
  if (!docs || !docs.length) {
    list.appendChild(el('li', empty, 'empty'));
    return;
  }
  docs.forEach(function (d) {
    list.appendChild(docRow(d, from));
  });
}

function loadRecents() {
  return bridge('getRecents').then(function (docs) {
    renderDocs($('recent-list'), docs, 'recent', 'No recent documents.');
  }).catch(showError);
}

function loadBookmarks() {
  return bridge('getBookmarks').then(function (docs) {
    renderDocs($('bookmark-list'), docs, 'bookmarks', 'No bookmarks.');
  }).catch(showError);
}

function refreshDocument(uri) {
  return bridge('getDocument', uri).then(function (d) {
    if (!d || !d.selfUri) {
      return;
    }
    rowsFor(uri).forEach(function (li) {
      li.replaceWith(docRow(d, li.dataset.from));
    });
  }).catch(showError);
}

function titleOf(uri) {
  var row = rowsFor(uri)[0];
  return row ? row.querySelector('.title').textContent : 'the document';
}

// ---- user, settings ----

function loadUser() {
  return bridge('getUserData').then(function (user) {
    var signedIn = !!(user && user.userSelfLink);
    $('user').textContent = signedIn ? (user.displayName || 'Signed in') : 'Not signed in';
    $('sign').textContent = signedIn ? 'Sign out' : 'Sign in';
    $('sign').dataset.op = signedIn ? 'runSignOut' : 'runSignIn';
    $('avatar').hidden = !(signedIn && user.avatarFilePath);
    if (signedIn && user.avatarFilePath) {
      $('avatar').src = user.avatarFilePath;
    }
  }).catch(showError);
}

var supportUri = '';

function loadSettings() {
  return Promise.all([bridge('getSettingsModel'), bridge('getAboutData'), bridge('getVersionEnvironmentData')]).then(function (r) {
    var settings = r[0] || {}, about = r[1] || {}, version = r[2] || {};
    var rows = [
      ['Signed in', settings.isSignedIn ? 'Yes' : 'No'],
      ['User', about.currentUserName],
      ['Connection', settings.connectionText || (settings.isConnected ? 'Connected' : 'Not connected')],
      ['Update available', settings.upgradeAvailable ? 'Yes' : 'No'],
      ['Version', version.fileVersion || about.fileVersion],
      ['Environment', version.environmentName],
      ['Domain', about.topLevelDomain],
      ['Log folder', about.logPath]
    ];
    var dl = $('settings');
    dl.textContent = '';
    rows.forEach(function (row) {
      dl.appendChild(el('dt', row[0]));
      dl.appendChild(el('dd', row[1] || '-'));
    });
    $('startup').checked = !!about.showUIOnStartUp;
    supportUri = about.supportUri || '';
    $('support').hidden = !supportUri;
  }).catch(showError);
}

// ---- workspaces and folders ----

var current = null;
var pendingUpload = null;
var navigation = 0; // only the latest folder or workspace request is shown

function loadWorkspaces() {
  var request = ++navigation;
  return bridge('getWorkspacesForBrowse').then(function (workspaces) {
    if (request !== navigation) {
      return;
    }
    current = null;
    $('folder-name').textContent = 'Workspaces';
    $('up').hidden = true;
    $('more').hidden = true;
    var list = $('browse-list');
    list.textContent = '';
    if (workspaces && workspaces.error) {
      list.appendChild(el('li', workspaces.errorMessage, 'empty'));
      return;
    }
    (workspaces || []).forEach(function (w) {
      list.appendChild(folderRow(w.title, w.documentLibraryUri, 'workspace'));
    });
    if (!list.children.length) {
      list.appendChild(el('li', 'No workspaces.', 'empty'));
    }
    updateUploadBar();
  }).catch(showError);
}

function folderRow(title, uri, kind) {
  var li = el('li', '', kind);
  li.appendChild(button(title, function () {
    openFolder(uri);
  }));
  return li;
}

function openFolder(uri, append) {
  var request = append ? navigation : ++navigation;
  return bridge('getFolderContents', uri).then(function (content) {
    if (request !== navigation) {
      return;
    }
    if (!append) {
      run('saveBrowseLocation', uri, '');
    }
    renderFolder(content, append);
  }).catch(showError);
}

function renderFolder(content, append) {
  var list = $('browse-list');
  if (!content || content.error) {
    list.textContent = '';
    list.appendChild(el('li', (content && content.errorMessage) || 'This folder could not be loaded.', 'empty'));
    return;
  }
  if (!append) {
    list.textContent = '';
    current = content;
  } else {
    current.nextUri = content.nextUri;
  }
  $('folder-name').textContent = current.displayName || '';
  $('up').hidden = !current.parentFolder;
  $('more').hidden = !content.nextUri;
  (content.folders || []).forEach(function (f) {
    list.appendChild(folderRow(f.title, f.selfUri, 'folder'));
  });
  (content.documents || []).forEach(function (d) {
    list.appendChild(docRow(d, 'workspace'));
  });
  if (!list.children.length) {
    list.appendChild(el('li', 'This folder is empty.', 'empty'));
  }
  updateUploadBar();
}

function updateUploadBar() {
  $('upload-bar').hidden = !pendingUpload;
  if (pendingUpload) {
    var target = current && current.createDocumentUri;
    $('upload-text').textContent = target
      ? 'Upload "' + pendingUpload.title + '" to this folder?'
      : 'Choose a folder to upload "' + pendingUpload.title + '" to.';
    $('upload-here').hidden = !target;
  }
}

function uploadHere() {
  run('uploadDocument', JSON.stringify({
    createDocumentLink: current.createDocumentUri,
    filePath: pendingUpload.filePath,
    title: pendingUpload.title,
    extension: pendingUpload.extension
  }), 'workspace');
  notify('Uploading "' + pendingUpload.title + '"\u2026');
  pendingUpload = null;
  updateUploadBar();
}

// ---- search ----

function search(term) {
  return bridge('search', term).then(function (result) {
    var list = $('search-list');
    list.textContent = '';
    ((result && result.workspaces) || []).forEach(function (w) {
      var li = folderRow(w.title, w.documentLibraryLink, 'workspace');
      li.firstChild.addEventListener('click', function () {
        showTab('browse', true);
      });
      list.appendChild(li);
    });
    ((result && result.documents) || []).forEach(function (d) {
      list.appendChild(docRow(d, 'filter'));
    });
    if (!list.children.length) {
      list.appendChild(el('li', 'Nothing found for "' + term + '".', 'empty'));
    }
    showTab('search');
  }).catch(showError);
}

function loadStatus() {
  return bridge('getSettingsModel').then(function (settings) {
    window.networkStatusChanged(!!(settings && settings.isConnected));
  }).catch(showError);
}

function loadAll() {
  loadStatus();
  loadUser();
  loadRecents();
  loadBookmarks();
  if (!$('tab-settings').hidden) {
    loadSettings();
  }
  if (!$('tab-browse').hidden) {
    loadWorkspaces();
  }
}

// ---- functions the app calls ----

window.recentListRefreshed = loadRecents;
window.refreshAllRecents = loadRecents;
window.recentAdded = function () {
  loadRecents();
};
window.recentRemoved = function (uri) {
  rowsFor(uri).forEach(function (li) {
    if (li.dataset.from === 'recent') {
      li.remove();
    }
  });
};
window.bookmarkAdded = function (uri) {
  loadBookmarks();
  refreshDocument(uri);
};
window.bookmarkRemoved = window.bookmarkAdded;
window.refreshDocument = refreshDocument;
window.refreshOpen = refreshDocument;
window.deleteDocument = function (uri) {
  rowsFor(uri).forEach(function (li) {
    li.remove();
  });
};
window.documentLocked = function (uri) {
  rowsFor(uri).forEach(function (li) {
    li.classList.add('locked');
  });
  refreshDocument(uri);
};
window.documentUnlocked = function (uri) {
  rowsFor(uri).forEach(function (li) {
    li.classList.remove('locked');
  });
  refreshDocument(uri);
};
window.showDocumentLockedDialog = function (uri) {
  notify('Your changes to ' + titleOf(uri) + ' were not uploaded because someone else has locked it.');
};
window.uploadVersionSucceeded = function (uri) {
  notify('A new version of ' + titleOf(uri) + ' was uploaded.');
};
window.networkStatusChanged = function (online) {
  $('net').textContent = online ? 'Online' : 'Offline';
  $('net').className = 'badge ' + (online ? 'online' : 'offline');
};
window.jitterChanged = function (waiting) {
  if (waiting) {
    $('net').textContent = 'Reconnecting\u2026';
  } else {
    loadStatus();
  }
};
window.refreshTraffic = function (traffic) {
  var docs = (traffic && traffic.documents) || [];
  $('traffic').textContent = docs.length
    ? 'Transferring ' + docs.map(function (t) {
        return t.fileName + ' (' + t.downloadCompletePercentage + '%)';
      }).join(', ')
    : '';
};
// Called for every avatar stored, document actors' too, so the signed-in user's own avatar is
// read back rather than taken from the arguments.
window.refreshUser = function (userSelfLink, avatarLink, avatarPath) {
  loadUser();
};
window.refreshOnSignIn = function () {
  $('notice').hidden = true;
  loadAll();
};
window.refreshOnSignOut = function () {
  $('notice').hidden = true;
  current = null;
  $('browse-list').textContent = '';
  $('search-list').textContent = '';
  loadAll();
};
window.showSigningOutProgress = function () {
  notify('Signing out\u2026');
};
window.reloadWorkspaces = function () {
  if (!current) {
    loadWorkspaces();
  }
};
window.updateAvailable = function () {
  notify('A new version of Velnelor Desktop is ready.', [['Restart to update', function () {
    run('runRestart');
  }]]);
};
window.showOnboarding = function () {
  notify('Welcome to Velnelor Desktop. Your recent documents and bookmarks appear here.', [['Got it', function () {
    run('onboardingDone');
  }]]);
};
window.showAbout = function () {
  showTab('settings');
};
window.showOpenDialog = function () {
  showTab('browse');
  notify('Choose a document to open.');
};
window.showVelnelorBrowse = function (filePath, fileName, extension) {
  pendingUpload = { filePath: filePath, title: fileName, extension: extension };
  showTab('browse');
  updateUploadBar();
};
window.folderContentsLoaded = function (requestId, json, error) {
  renderFolder(error ? { error: true, errorMessage: error } : parse(json));
};
// Windows passes only a path (or nothing for a drop it refuses); the Mac adds a state.
window.fileDraggedOver = function (path, state) {
  var messages = {
    not_logged_in: 'Sign in to upload files.',
    multiple_files: 'Drop one file at a time.',
    directory: 'Folders cannot be uploaded.',
    invalid_file: 'This item cannot be uploaded.'
  };
  var name = path ? path.split(/[\\/]/).pop() : '';
  $('drop-text').textContent = path && (!state || state === 'valid')
    ? 'Drop to upload ' + name
    : messages[state] || 'This item cannot be uploaded.';
  $('drop').hidden = false;
};
window.fileDragLeave = function () {
  $('drop').hidden = true;
};

// ---- start ----

document.addEventListener('click', function (event) {
  var target = event.target.closest('button[data-op]');
  if (target) {
    run(target.dataset.op, target.dataset.uri, target.dataset.from);
  }
  var tab = event.target.closest('button[data-tab]');
  if (tab) {
    showTab(tab.dataset.tab);
  }
});

document.addEventListener('DOMContentLoaded', function () {
  $('notice-close').addEventListener('click', function () {
    $('notice').hidden = true;
  });
  $('refresh-bookmarks').addEventListener('click', function () {
    bridge('refreshBookmarks').then(function (result) {
      if (result && result.success === false) {
        notify('Bookmarks could not be refreshed: ' + result.message);
      }
    }).catch(showError);
  });
  $('up').addEventListener('click', function () {
    openFolder(current.parentFolder);
  });
  $('to-workspaces').addEventListener('click', loadWorkspaces);
  $('more').addEventListener('click', function () {
    openFolder(current.nextUri, true);
  });
  $('upload-here').addEventListener('click', uploadHere);
  $('upload-cancel').addEventListener('click', function () {
    pendingUpload = null;
    updateUploadBar();
  });
  $('startup').addEventListener('change', function () {
    run('showUiOnStartUp', $('startup').checked ? 'True' : 'False');
  });
  $('support').addEventListener('click', function () {
    run('openWeb', supportUri);
  });
  $('search-form').addEventListener('submit', function (event) {
    event.preventDefault();
    var term = $('search-term').value.trim();
    if (term) {
      search(term);
    }
  });
  showTab('recent');
  loadAll();
  bridge('pageReady').catch(showError);
});
